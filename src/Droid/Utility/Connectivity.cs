/*
 * Checks the active network and broadcasts the result on the ShowOffLineScreen message, N when
 * connected and Y otherwise, then returns true or false. Every call sends the message, even when
 * nothing changed.
 */
using Android.Content;
using Android.Net;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PelteTo.Droid.Utility
{
    public class Connectivity
    {
        public static bool CheckConnectivity()
        {
            var connectivityManager = (ConnectivityManager)Xamarin.Forms.Forms.Context.GetSystemService(Context.ConnectivityService);
            var currentNetwork = connectivityManager.ActiveNetworkInfo;

            if ((currentNetwork != null) && (currentNetwork.IsConnected))
            {
                MessagingCenter.Send("N", "ShowOffLineScreen");
                return true;
            }
            else
            {
                MessagingCenter.Send("Y", "ShowOffLineScreen");
                return false;
            }
        }
    }
}
