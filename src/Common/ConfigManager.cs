using System.Configuration;

namespace QUANONEX.Scanner.Common
{
    public class ConfigManager
    {
        /// <summary>
        /// App.config appSettings 的值，没有时为 null
        /// </summary>
        public static string GetConfig(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }
    }
}
