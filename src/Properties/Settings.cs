/*
 * Holds one shared, synchronized settings object with a user-scoped HideConsoleWindow flag that
 * defaults to true.
 */
namespace AccoreConsoleDemo.Properties
{
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so reads and writes from several threads are serialized.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool HideConsoleWindow
        {
            get
            {
                // Returns the stored user value, or the declared default when none has been saved.
                return ((bool)(this["HideConsoleWindow"]));
            }
            set
            {
                this["HideConsoleWindow"] = value;
            }
        }
    }
}
