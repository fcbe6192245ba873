/*
 * Named setting value whose Name is an alias for ID, so assigning either changes both.
 */
namespace Calrevel.Connect
{
    using Calrevel.Web.Domain;

    public class Setting : IIdentifiable
    {
        public string ID { get; set; }

        public string Value { get; set; }

        public string Name
        {
            get { return ID; }
            set { ID = value; }
        }
    }
}
