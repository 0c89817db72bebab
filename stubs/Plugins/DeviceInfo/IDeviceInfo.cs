// Stands in for Xam.Plugin.DeviceInfo: Plugin.DeviceInfo.Abstractions.IDeviceInfo and Platform.
namespace Plugin.DeviceInfo.Abstractions
{
    public enum Platform
    {
        Unknown,
        Windows,
        macOS,
        Linux
    }

    public interface IDeviceInfo
    {
        Platform Platform { get; }

        string Model { get; }
    }
}
