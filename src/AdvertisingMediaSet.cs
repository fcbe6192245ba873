/*
 * Links a media set code and URL to an optional advertising profile by its Id.
 */
namespace Calrevel.Connect
{
    public class AdvertisingMediaSet
    {
        public int Id { get; set; }
        public int? AdvertisingProfileId { get; set; }
        public string MediaSetCode { get; set; }
        public int? Hopk { get; set; }
        public string URL { get; set; }
    }
}
