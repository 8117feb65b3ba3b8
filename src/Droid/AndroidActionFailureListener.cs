/*
 * Play services task failure listener that writes a fixed message to the console and ignores the
 * exception.
 */
using System;
using Android.Gms.Tasks;
using PelteTo.Droid;

namespace PelteTo.Droid
{
    class AndroidActionFailureListener : Java.Lang.Object, IOnFailureListener
    {
        public void OnFailure(Java.Lang.Exception e)
        {
            Console.WriteLine("Inside failure");
        }
    }
}
