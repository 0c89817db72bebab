// Helpers/Settings.cs
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace Ace.Helpers
{
    // Plugin.Settings - cross platform settings helper
    // https://github.com/jamesmontemagno/SettingsPlugin

    // Get plugin:
    // https://www.nuget.org/packages/Xam.Plugins.Settings/
    // Install-Package Xam.Plugins.Settings

    /// <summary>
    /// This is the Settings static class that can be used in your Core solution or in any
    /// of your client applications. All settings are laid out the same exact way with getters
    /// and setters. 
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Read on every access rather than cached, so it always uses the current platform settings
        /// instance.
        /// </summary>
        private static ISettings AppSettings => CrossSettings.Current;

        #region Setting Constants
        //Setting constants
        private const string SettingsKey = "settings_key";
        private static readonly string SettingsDefault = string.Empty;

        #endregion


        public static string GeneralSettings
        {
            // Returns an empty string when nothing has been stored under the key yet.
            get { return AppSettings.GetValueOrDefault<string>(SettingsKey, SettingsDefault); }
            // Everything in GeneralSettings is stored as one string under a single key.
            set { AppSettings.AddOrUpdateValue<string>(SettingsKey, value); }
        }
       
    }
}
