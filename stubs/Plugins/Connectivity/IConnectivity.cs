// Stands in for Xam.Plugin.Connectivity: Plugin.Connectivity.Abstractions.IConnectivity.
namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        bool IsConnected { get; }
    }
}
