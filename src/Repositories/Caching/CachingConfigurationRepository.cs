/*
 * Reads system settings through the cached read-only repository and turns each stored string value
 * into whatever type the caller asks for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Web.Caching;
using Calrevel.Web.Repository;


namespace Calrevel.Connect.Repositories.Caching
{
    public class CachingConfigurationRepository : CachingReadOnlyRepository<Setting>, IConfigurationRepository
    {
        public CachingConfigurationRepository(IGetAllRepository<Setting> repository,
                                              ICache<IEnumerable<Setting>> cache,
                                              TimeSpan expirationTime,
                                              ICache<ILookup<string, Setting>> idCache) :
            base(repository, cache, expirationTime, idCache)
        { }

        /// <summary>
        /// The new modifier hides rather than overrides the base GetAll; this version only forwards
        /// to the base call, so the result is the same either way.
        /// </summary>
        public new IQueryable<Setting> GetAll()
        {
            return base.GetAll();
        }

        public T GetSystemSetting<T>(string settingName)
        {
            var setting = GetById(settingName);

            // A missing setting throws instead of returning default(T), so callers never mistake
            // an absent setting for a real value.
            if (setting == null)
            {
                throw new ApplicationException(string.Format("Could not load setting {0} from cache.", settingName));
            }

            var convertedSetting = DbDataTypes.DbSettingValueConverter.ConvertConfigValueToType<T>(setting.Value);
            return convertedSetting;
        }
    }
}
