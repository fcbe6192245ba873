using System;
using System.Text;
using Calrevel.Data;

namespace Calrevel.Connect.Repositories.DCEngine
{
    /// <summary>
    /// Data Connect Engine version of Loyalty Configuration Repository
    /// </summary>
    public class LoyaltyConfigurationRepository : ILoyaltyConfigurationRepository
    {
        readonly Data.DCEngine _data;

        /// <summary>
        /// Create a new ILoyaltyConfigurationRepository that uses DCEngine
        /// </summary>
        /// <param name="data">DataContext to read and write from</param>
        public LoyaltyConfigurationRepository(Data.DCEngine data)
        {
            _data = data;
        }

        #region ILoyaltyConfigurationRepository Implementation

        /// <summary>
        /// Returns the Loyalty Local Settings setup for the specified application id, if the id provided is
        /// blank the default application id settings will be returned.
        /// </summary>
        /// <param name="applicationId">Application id to retrieve the settings for.</param>
        /// <returns>Loyalty Local Settings</returns>
        public string GetLoyaltyLocalSettings(string applicationId)
        {
            // A blank application id goes straight to the defaults stored under "-".
            if (string.IsNullOrWhiteSpace(applicationId))
            {
                return GetLoyaltyLocalSettingsDefaultInternal();
            }

            var settings = GetLoyaltyLocalSettingsInternal(applicationId);

            // An application with no row falls back to the default row.
            if (string.IsNullOrEmpty(settings))
            {
                settings = GetLoyaltyLocalSettingsDefaultInternal();
            }

            return settings;
        }

        private string GetLoyaltyLocalSettingsDefaultInternal()
        {
            return GetLoyaltyLocalSettingsInternal("-");
        }

        private string GetLoyaltyLocalSettingsInternal(string applicationId)
        {
            var sql = string.Format(@"SELECT LMC_strCinemaID, LMC_strHOServerID, LMC_intLoggingLevel, LMC_strUseLoyalLink, LMC_strConnectorProgId, LMC_strServiceSettings1
                FROM dbo.tblLoyaltyModuleConfig WHERE LMC_strApplicationId = {0}", Data.DCEngine.SQLServerStr(applicationId));

            DCList list = null;

            if (!_data.GetList(sql, ref list))
            {
                throw new ApplicationException(string.Format(
                    "Could not load tblLoyaltyModuleConfig settings for application id {0}. Consult DCEngine " +
                    "error logs for details", applicationId));
            }

            // The list is not disposed here, unlike the other repositories.
            if (list.RowCount == 0)
            {
                //No settings found, null will be returned by the calling code. 
                return null;
            }

            if (list.RowCount > 1)
            {
                //Db Structure suggests only 1 setting is returned (PK). This should be impossible!
                throw new ApplicationException(string.Format(
                    "Error loading tblLoyaltyModuleConfig settings for application id {0}. More than one row returned.", applicationId));
            }

            //Return the first (and only) settings row
            var settingsBuilder = new StringBuilder();
            // The settings are returned as a single string of name=value; pairs in fixed column
            // order. A null column becomes an empty value, as in LMC_strHOServerID=;. A value that
            // contains ';' or '=' is not escaped, which can confuse whatever splits the string
            // later.
            settingsBuilder.AppendFormat("LMC_strCinemaID={0};", list.FieldValueNoNull("LMC_strCinemaID", string.Empty));
            settingsBuilder.AppendFormat("LMC_strHOServerID={0};", list.FieldValueNoNull("LMC_strHOServerID", string.Empty));
            settingsBuilder.AppendFormat("LMC_intLoggingLevel={0};", list.FieldValueNoNull("LMC_intLoggingLevel", string.Empty));
            settingsBuilder.AppendFormat("LMC_strUseLoyalLink={0};", list.FieldValueNoNull("LMC_strUseLoyalLink", string.Empty));
            settingsBuilder.AppendFormat("LMC_strConnectorProgId={0};", list.FieldValueNoNull("LMC_strConnectorProgId", string.Empty));
            settingsBuilder.AppendFormat("LMC_strServiceSettings1={0};", list.FieldValueNoNull("LMC_strServiceSettings1", string.Empty));

            return settingsBuilder.ToString();
        }

        #endregion
    }
}
