/*
 * Reads the installed package's version name, parses it with invariant culture and stores it in
 * App.AppVersion; NeedUpdate returns false whether this succeeds or throws.
 */
using System;
using Android.Content;
using Android.Content.PM;

namespace PelteTo.Droid.Utility
{
    public class CheckUpdate
    {
        public static bool NeedUpdate(Context context)
        {
            double version = 0;

            try
            {
                // A name like 1.10 parses to 1.1 and is stored as 1.1; 2.1.0 fails to parse and
                // leaves AppVersion unchanged.
                version = Convert.ToDouble(context.PackageManager.GetPackageInfo("com.fennonex.tormenex", 0).VersionName, System.Globalization.CultureInfo.InvariantCulture);
                App.AppVersion = version.ToString(System.Globalization.CultureInfo.InvariantCulture);
                return false;
            }
            catch (Exception e)
            {
                return false;
            }
        }
    }
}
