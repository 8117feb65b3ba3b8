/*
 * Play services task success listener: when the result is dynamic link data, its link is read and
 * printed to the console; any other result is ignored, and the link is not passed anywhere else.
 */
using System;
using Android.Gms.Tasks;
using Android.Net;
using Firebase.DynamicLinks;
using PelteTo.Droid;
using PelteTo.Utilities;
using Xamarin.Forms;

namespace PelteTo.Droid
{
    class AndroidActionSuccessListener : Java.Lang.Object, IOnSuccessListener
    {
        public void OnSuccess(Java.Lang.Object result)
        {
            Android.Net.Uri deepLink = null;
            if (result is PendingDynamicLinkData resultValue)
            {
                deepLink = resultValue.Link;
                Console.WriteLine("Link is...." + deepLink);
            }
        }
    }
}
