using System;
using Android.Content;
using Android.Content.PM;

namespace PelteTo.Droid.Utility
{
    public class CheckUpdate
    {
        public static bool NeedUpdate(Context context)
        {
            string version = string.Empty;
            string versions = string.Empty;
            double Versions1 = 0;

            try
            {
                Versions1 = Convert.ToDouble(context.PackageManager.GetPackageInfo("com.fennonex.tormenex", 0).VersionName, System.Globalization.CultureInfo.InvariantCulture);
                App.AppVersion = Versions1.ToString(System.Globalization.CultureInfo.InvariantCulture);
                return false;
            }
            catch (Exception e)
            {
                return false;
            }
        }
    }
}
