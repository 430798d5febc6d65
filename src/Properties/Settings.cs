/*
 * Keeps five user-scoped string settings through ApplicationSettingsBase: the data folder, a
 * client id, and one configuration text for each of three scanner brands. Each setting is empty by
 * default. Default is one synchronized instance shared by all callers, and values reach disk only
 * when Save is called on it.
 */
using System.Configuration;

namespace QUANONEX.Scanner.Properties
{
    /// <summary>
    /// 用户设置，由 config_manager 读写并保存
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string dataDir
        {
            // The key string has to equal the property name, because the settings are looked up by
            // that name.
            get { return (string)this["dataDir"]; }
            set { this["dataDir"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string unique_client_id
        {
            get { return (string)this["unique_client_id"]; }
            set { this["unique_client_id"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string CannonConfig
        {
            get { return (string)this["CannonConfig"]; }
            set { this["CannonConfig"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string PanasonicConfig
        {
            get { return (string)this["PanasonicConfig"]; }
            set { this["PanasonicConfig"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string KodakConfig
        {
            get { return (string)this["KodakConfig"]; }
            set { this["KodakConfig"] = value; }
        }
    }
}
