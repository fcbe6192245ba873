/*
 * Reads every row of tblAddressModuleConfig through the injected DCEngine and returns the rows as
 * in-memory AddressModuleConfig objects. GetAll runs the query and throws when GetList reports
 * failure. It then hands the DCList to GetConfigFromDataList, which walks the rows and lets
 * GetAddressFromDataList copy six columns into each object. The list is built inside the using
 * block, so all rows are read before the DCList is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Calrevel.Web.Repository;

using Calrevel.Data;

namespace Calrevel.Connect.Repositories.DCEngine
{
    public class AddressModuleConfigRepository : IGetAllRepository<AddressModuleConfig>
    {
        private readonly Calrevel.Data.DCEngine _data;

        public AddressModuleConfigRepository(Calrevel.Data.DCEngine data)
        {
            _data = data;
        }

        public IQueryable<AddressModuleConfig> GetAll()
        {
            DCList data = null;

            string sql = @"SELECT AMC_strName,
                                        AMC_strDescription,
                                        AMC_strStatus,
                                        AMC_strAssemblyName,
                                        AMC_strControlSettings,
                                        AMC_strServiceSettings1
                                 FROM tblAddressModuleConfig";

            // GetList fills data through the ref argument and reports success as a bool; on false
            // nothing usable has been loaded, so the method stops with an exception.
            if (!this._data.GetList(sql, ref data))
            {
                throw new Exception("Could not load list of AddressModuleConfig. Consult DCEngine error logs for details");
            }

            IQueryable<AddressModuleConfig> addresses;

            using (data)
            {
                addresses = GetConfigFromDataList(data);
            }

            return addresses;
        }

        private static IQueryable<AddressModuleConfig> GetConfigFromDataList(DCList configList)
        {
            var configs = new List<AddressModuleConfig>();

            while (configList.MoveNext())
            {
                var config = new AddressModuleConfig();
                GetAddressFromDataList(configList, config);
                configs.Add(config);
            }

            return configs.AsQueryable();
        }

        private static void GetAddressFromDataList(DCList configList, AddressModuleConfig config)
        {
            // Only the name, description and status use FieldValue; the last three columns use
            // FieldValueNoNull. The name column becomes the ID, and AMC_strServiceSettings1
            // becomes ServiceSettings.
            config.ID = (string)configList.FieldValue("AMC_strName");
            config.Description = (string)configList.FieldValue("AMC_strDescription");
            config.Status = (string)configList.FieldValue("AMC_strStatus");
            config.AssemblyName = (string)configList.FieldValueNoNull("AMC_strAssemblyName");
            config.ControlSettings = (string)configList.FieldValueNoNull("AMC_strControlSettings");
            config.ServiceSettings = (string)configList.FieldValueNoNull("AMC_strServiceSettings1");
        }
    }
}
