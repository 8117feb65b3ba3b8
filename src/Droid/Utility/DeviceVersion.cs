using Android.OS;
using PelteTo.Utilities;
using Xamarin.Forms;

[assembly: Dependency(typeof(PelteTo.Droid.Utility.DeviceVersion))]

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
