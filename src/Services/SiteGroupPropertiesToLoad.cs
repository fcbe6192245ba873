/*
 * Flags which optional site-group data to load, here cinema concept attributes.
 */
namespace Calrevel.Connect.Services
{
    public class SiteGroupPropertiesToLoad 
    {
        public bool LoadConceptAttributesForCinema { get; set; }
    }
}
