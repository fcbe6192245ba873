/*
 * Reuses the ODataRepository base for Genre entities and overrides only GetEntitySetName, so the
 * set name reported is LoyaltyGenrePreferences.
 */
using System.Data.Services.Client;
using Calrevel.Connect.Loyalty.Preferences;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Repositories.OData
{
    public class ODataLoyaltyGenrePreferenceRepository : ODataRepository<Genre>
    {
        public ODataLoyaltyGenrePreferenceRepository(DataServiceContext dataServiceContext) : base(dataServiceContext)
        {
        }

        protected override string GetEntitySetName()
        {
            return "LoyaltyGenrePreferences";
        }
    }
}
