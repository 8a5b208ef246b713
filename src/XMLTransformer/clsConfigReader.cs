/*
 * Reads appSettings from the exe's configuration file. A missing key gives null, so AutoScrutiny
 * counts as on only when it is exactly "1".
 */
using System.Configuration;

namespace XMLTransformer
{
    static class clsConfigReader
    {
        public static string GetConfigValue(string sKey)
        {
            return ConfigurationManager.AppSettings[sKey];
        }

        public static bool CheckSingleRunEnable()
        {
            return GetConfigValue("AutoScrutiny") == "1";
        }

        public static string GetAutoDCRPath()
        {
            return GetConfigValue("AutoDCR");
        }
    }
}
