/*
 * Holds one nullable boolean per member detail field, so each field can be true, false or null;
 * nothing here assigns a default.
 */
namespace Calrevel.Connect.Loyalty
{
    public class MemberFieldFlags
    {
        public bool? FirstName { get; set; }
        public bool? LastName { get; set; }
        public bool? Phone { get; set; }
        public bool? Address { get; set; }
        public bool? Email { get; set; }
        public bool? NationalId { get; set; }
        public bool? ExternalId { get; set; }
        public bool? Birthday { get; set; }
    }
}
