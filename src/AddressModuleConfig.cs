/*
 * Holds one address module's configuration: its ID, description, status, assembly name and two
 * settings strings, with IsActive derived from the status.
 */
using Calrevel.Web.Domain;

namespace Calrevel.Connect
{
    public class AddressModuleConfig : IIdentifiable
    {
        public string ID { get; set; }
        public string Description { get; set; }
        public string Status { get; set; }
        public string AssemblyName { get; set; }
        public string ControlSettings { get; set; }
        public string ServiceSettings { get; set; }

        /// <summary>
        /// True only when Status is exactly "A" (case-sensitive), so null or any other value counts
        /// as inactive.
        /// </summary>
        public bool IsActive
        { 
            get 
            { 
                return Status == "A";
            }
        }
    }
}
