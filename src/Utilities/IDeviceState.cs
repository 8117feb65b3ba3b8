/*
 * Platform contract reporting whether the network can be reached right now.
 */
namespace PelteTo.Utilities
{
    public interface IDeviceState
    {
        bool isNetworkReachable();
    }
}
