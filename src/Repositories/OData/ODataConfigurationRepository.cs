/*
 * Looks up typed system settings by name among the Setting entities that the ODataRepository base
 * exposes through GetAll.
 */
using System.Data.Services.Client;
using System.Linq;
using Calrevel.Connect.Repositories.DbDataTypes;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Repositories.OData
{
    public class ODataConfigurationRepository : ODataRepository<Setting>, IConfigurationRepository
    {
        public ODataConfigurationRepository(DataServiceContext dataServiceContext) : base(dataServiceContext)
        {
        }
        
        public T GetSystemSetting<T>(string settingName)
        {
            // AsEnumerable makes the name filter run in memory over every fetched setting. The
            // first match wins, and a missing name yields default(T), for example 0 for int or
            // null for string.
            var setting = GetAll()
                .AsEnumerable()
                .Where(s => s.Name == settingName)
                .FirstOrDefault();

            if (setting != null)
            {
                return DbSettingValueConverter.ConvertConfigValueToType<T>(setting.Value);
            }
            return default(T);
        }
    }
}
