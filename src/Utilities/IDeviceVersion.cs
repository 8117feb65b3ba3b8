/*
 * Platform contract reporting whether the device runs below Android M.
 */
namespace PelteTo.Utilities
{
    public interface IDeviceVersion
    {
        bool isVersionBelowAndroidM();
    }
}
