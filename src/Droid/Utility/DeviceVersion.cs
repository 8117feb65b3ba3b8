using Android.OS;
using PelteTo.Utilities;

namespace PelteTo.Droid.Utility
{
    public class DeviceVersion : IDeviceVersion
    {
        public bool isVersionBelowAndroidM()
        {
            return (int)Build.VERSION.SdkInt < 23;
        }
    }
}
