/*
 * Broadcast receiver that reruns the connectivity check on every broadcast it gets, ignoring the
 * intent, so the offline-screen message is refreshed.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PelteTo.Droid.Utility
{
    public class NetworkReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            Connectivity.CheckConnectivity();
        }     

    }
}
