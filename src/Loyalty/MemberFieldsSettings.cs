/*
 * Groups three member field flag sets: one for required fields, one for editable fields and one
 * for displayed fields.
 */
namespace Calrevel.Connect.Loyalty
{
    public class MemberFieldsSettings
    {
        public MemberFieldFlags RequiredFields { get; set; }
        public MemberFieldFlags EditFields { get; set; }        
        public MemberFieldFlags DisplayFields { get; set; }
    }
}
