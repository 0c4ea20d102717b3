namespace AppUpdater.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DontPerformAutoUpdate
        {
            get { return ((bool)(this["DontPerformAutoUpdate"])); }
            set { this["DontPerformAutoUpdate"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://www.updates-host.example/")]
        public string UpdateServer
        {
            get { return ((string)(this["UpdateServer"])); }
            set { this["UpdateServer"] = value; }
        }
    }
}
