/*
 * Android implementation of IDeviceState for the Forms dependency service; the reachability check
 * also broadcasts the offline-screen message.
 */
using Android.Graphics;
using PelteTo.Droid.Utility;
using PelteTo.Utilities;
using Xamarin.Forms;

[assembly: Dependency(typeof(PelteTo.Droid.DeviceState))]

namespace PelteTo.Droid
{
    public class DeviceState : IDeviceState
    {
        public bool isNetworkReachable()
        {
            return Connectivity.CheckConnectivity();
        }
    }
}
