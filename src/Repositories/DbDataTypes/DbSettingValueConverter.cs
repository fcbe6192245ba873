/*
 * Converts a stored setting string to the requested type. For bool, "yes" or "on" in any case
 * gives true and everything else gives false; other types, such as an int from "30", go through
 * Convert.ChangeType.
 */
using System;


namespace Calrevel.Connect.Repositories.DbDataTypes
{
    public class DbSettingValueConverter
    {
        public static T ConvertConfigValueToType<T>(string configStringValue)
        {
            object valueToConvert;
            if (typeof(T) == typeof(bool))
            {
                valueToConvert = configStringValue.ToUpper() == "YES" || configStringValue.ToUpper() == "ON";
            }
            else
            {
                valueToConvert = configStringValue;
            }
            return (T)Convert.ChangeType(valueToConvert, typeof(T));
        }
    }
}
