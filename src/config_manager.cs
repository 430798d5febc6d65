/*
 * Reads and writes named application settings through the ApplicationSettingsBase passed to Init,
 * which must be called before Get or Set.
 */
using System.Configuration;

namespace QUANONEX.Scanner.Biz
{
    public class config_manager
    {
        private static ApplicationSettingsBase config { get; set; }

        public static void Init(ApplicationSettingsBase _config)
        {
            config = _config;
        }

        /// <summary>
        /// Returns null when the key is not a defined setting or its value is null; otherwise
        /// returns the value's ToString.
        /// </summary>
        public static string Get(string key)
        {
            string val = null;
            var property = config.Properties[key];
            if (property != null)
            {
                object value = config[key];
                if (value != null)
                {
                    val = value.ToString();
                }
            }
            return val;
        }

        public static bool Set(string key, string value)
        {
            bool isSuccess = false;
            var property = config.Properties[key];
            if (property != null)
            {
                // Only defined keys are written, and each write is saved at once.
                config[key] = value;
                config.Save();
                isSuccess = true;
            }
            return isSuccess;
        }
    }
}
