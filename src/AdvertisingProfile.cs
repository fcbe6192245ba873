/*
 * Describes an advertising profile and whether it is meant for mobile.
 */
namespace Calrevel.Connect
{
    public class AdvertisingProfile
    {
        public int Id { get; set; }
        public string Description { get; set; }
        public bool IsForMobile { get; set; }
        public int? Hopk { get; set; }
    }
}
