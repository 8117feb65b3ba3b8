/*
 * Android implementation of IDeviceVersion, registered with the Forms dependency service; returns
 * true only on API levels below 23.
 */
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
            return Build.VERSION.SdkInt < BuildVersionCodes.M;
        }
    }
}
