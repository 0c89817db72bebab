// Stands in for Xam.Plugins.Settings: Plugin.Settings.Abstractions.ISettings.
namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        T GetValueOrDefault<T>(string key, T defaultValue);

        void AddOrUpdateValue<T>(string key, T value);
    }
}
