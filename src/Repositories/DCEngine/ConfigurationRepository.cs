/*
 * Reads settings from tblConfigure and loyalty module settings from tblLoyaltyModuleConfig through
 * DCEngine. GetSystemSetting fetches one named value, checks that exactly one row came back, and
 * converts the string to the requested type; GetAll returns every name and value pair.
 * GetLoyaltyLocalSettings looks up the row for an application ID, falls back to the row keyed "-",
 * and flattens its columns into one semicolon-separated string. GetList failures and unexpected
 * row counts surface as ApplicationException.
 */
using System;
using System.Linq;

using Calrevel.Data;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Repositories.DCEngine
{
    public class ConfigurationRepository : IConfigurationRepository
    {
        private readonly Calrevel.Data.DCEngine _data;
        /// <summary>
        /// The logger is used only when no loyalty settings row exists for an application ID.
        /// </summary>
        private readonly Calrevel.Web.ILogger _logger;

        public ConfigurationRepository(Calrevel.Data.DCEngine data, Calrevel.Web.ILogger logger)
        {
            _data = data;
            _logger = logger;
        }

        public T GetSystemSetting<T>(string settingName)
        {
            string sql = string.Format(@"
                        SELECT Configure_strValue FROM tblConfigure
                        WHERE Configure_strName = {0}", Calrevel.Data.DCEngine.SQLServerStr(settingName));

            DCList data = null;
            
            if (!this._data.GetList(sql, ref data))
            {
                throw new ApplicationException(string.Format("Could not load tblConfigure setting {0}. Consult DCEngine error logs for details", settingName));
            }

            string configValue;

            using (data)
            {
                // The row count is checked before the value is read, so zero or several rows for
                // the name throw rather than yield a default or an arbitrary row.
                EnsureConfigDataIsValid(data, settingName);

                // If the value arrives as null and T is bool, ConvertConfigValueToType throws
                // NullReferenceException at ToUpper.
                configValue = (string)data.FieldValueNoNull("Configure_strValue", null);
            }
            
            return ConvertConfigValueToType<T>(configValue);
        }

        private static T ConvertConfigValueToType<T>(string configStringValue)
        {
            object value;

            // Only "YES" and "ON", in any letter case, give true; "Y", "TRUE", "1" and any other
            // text give false.
            if (typeof(T) == typeof(bool))
            {
                value = configStringValue.ToUpper() == "YES" || configStringValue.ToUpper() == "ON";
            }
            else
            {
                value = configStringValue;
            }

            // Other types go through Convert.ChangeType from the string: for int, "30" gives 30
            // and "abc" throws FormatException; for string the text comes back unchanged.
            return (T)Convert.ChangeType(value, typeof(T));
        }

        private static void EnsureConfigDataIsValid(DCList configValuesList, string settingName)
        {
            if (configValuesList.RowCount == 0)
            {
                throw new ApplicationException(string.Format("Could not find tblConfigure setting {0}. Zero rows returned.", settingName));
            }

            if (configValuesList.RowCount > 1)
            {
                throw new ApplicationException(string.Format("Error loading tblConfigure setting {0}. More than one row returned.", settingName));
            }
        }

        public IQueryable<Setting> GetAll()
        {
            DCList data = null;

            if (!this._data.GetList("SELECT Configure_strName, Configure_strValue FROM tblConfigure", ref data))
            {
                throw new ApplicationException("Could not load tblConfigure settings. Consult DCEngine error logs for details");
            }

            IQueryable<Setting> settingsQ;

            using (data)
            {
                settingsQ = this.GetSettingsFromDataList(data);
            }

            return settingsQ;
        }

        /// <summary>
        /// Each row becomes a Setting whose ID is the setting name; an empty table gives an empty
        /// queryable.
        /// </summary>
        private IQueryable<Setting> GetSettingsFromDataList(DCList settingDataList)
        {
            var settings = new System.Collections.Generic.List<Setting>();

            while (settingDataList.MoveNext())
            {
                Setting setting = new Setting();
                this.LoadSettingFromDataList(setting, settingDataList);
                settings.Add(setting);
            }

            return settings.AsQueryable();
        }

        public void LoadSettingFromDataList(Setting setting, DCList settingDataList)
        {
            setting.ID = (string)settingDataList.FieldValue("Configure_strName");
            setting.Value = (string)settingDataList.FieldValueNoNull("Configure_strValue", null);
        }

        /// <summary>
        /// A null, empty or whitespace applicationId goes straight to the "-" row. Otherwise the
        /// application's own row is tried first, and a null or empty result, which a missing row
        /// produces, falls back to the "-" row. If that row is missing too, the method returns
        /// null.
        /// </summary>
        public string GetLoyaltyLocalSettings(string applicationId)
        {
            if (string.IsNullOrWhiteSpace(applicationId))
            {
                return this.GetLoyaltyLocalSettingsDefaultInternal();
            }

            string settings = this.GetLoyaltyLocalSettingsInternal(applicationId);

            if (string.IsNullOrEmpty(settings))
            {
                settings = this.GetLoyaltyLocalSettingsDefaultInternal();
            }

            return settings;
        }

        private string GetLoyaltyLocalSettingsDefaultInternal()
        {
            return this.GetLoyaltyLocalSettingsInternal("-");
        }

        private string GetLoyaltyLocalSettingsInternal(string applicationId)
        {
            string sql = string.Format("SELECT LMC_strCinemaID, LMC_strHOServerID, LMC_intLoggingLevel, LMC_strUseLoyalLink, LMC_strConnectorProgId, LMC_strServiceSettings1\r\n                FROM dbo.tblLoyaltyModuleConfig WHERE LMC_strApplicationId = {0}", Calrevel.Data.DCEngine.SQLServerStr(applicationId));
            DCList data = null;
            
            if (!this._data.GetList(sql, ref data))
            {
                throw new ApplicationException(
                    string.Format("Could not load tblLoyaltyModuleConfig settings for application id {0}. Consult DCEngine error logs for details", applicationId));
            }

            // No row is not an error here: it is logged and null is returned, which
            // GetLoyaltyLocalSettings treats as the cue to try the "-" row.
            if (data.RowCount == 0)
            {
                this._logger.LogMessage(string.Format("Could not load tblLoyaltyModuleConfig settings for application id {0}", applicationId));
                return null;
            }

            if (data.RowCount > 1)
            {
                throw new ApplicationException(
                    string.Format("Error loading tblLoyaltyModuleConfig settings for application id {0}. More than one row returned.", applicationId));
            }

            // The result is name=value pairs in this fixed order, each ending in a semicolon; for
            // example, a row with cinema "001" and the rest null gives
            // "LMC_strCinemaID=001;LMC_strHOServerID=;" and so on, with empty values for the
            // nulls.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendFormat("LMC_strCinemaID={0};", data.FieldValueNoNull("LMC_strCinemaID", (object)string.Empty));
            sb.AppendFormat("LMC_strHOServerID={0};", data.FieldValueNoNull("LMC_strHOServerID", (object)string.Empty));
            sb.AppendFormat("LMC_intLoggingLevel={0};", data.FieldValueNoNull("LMC_intLoggingLevel", (object)string.Empty));
            sb.AppendFormat("LMC_strUseLoyalLink={0};", data.FieldValueNoNull("LMC_strUseLoyalLink", (object)string.Empty));
            sb.AppendFormat("LMC_strConnectorProgId={0};", data.FieldValueNoNull("LMC_strConnectorProgId", (object)string.Empty));
            sb.AppendFormat("LMC_strServiceSettings1={0};", data.FieldValueNoNull("LMC_strServiceSettings1", (object)string.Empty));

            return sb.ToString();
        }
    }
}
