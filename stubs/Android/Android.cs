// Stand-in for Android's app model (Android.App, Android.Content, Android.OS, Android.Net,
// Android.Provider, Android.Preferences, Android.Locations, Android.Media, Android.Util, Manifest):
// called members only. Lifecycle calls come from stubs/Device; the phone's state is PhoneHost.Phone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Xml.Linq;
using PhoneHost;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
        }
    }

    /// <summary>The app's manifest, read from the build output.</summary>
    public static class AppManifest
    {
        static XDocument document;
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

        static XDocument Document => document ??= XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Droid", "Properties", "AndroidManifest.xml"));
        public static string Package => (string)Document.Root.Attribute("package");
        public static string VersionName => (string)Document.Root.Attribute(android + "versionName");
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes { KitkatWatch = 20, Lollipop = 21, M = 23, O = 26, Tiramisu = 33 }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)Phone.SdkInt;
        }
    }

    public static class Process
    {
        public static int MyPid() => Environment.ProcessId;
        public static void KillProcess(int pid) => Phone.Kill(pid);
    }

    public class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public void PutString(string key, string value) => Values[key] = value;
        public void PutInt(string key, int value) => Values[key] = value;
        public void PutBoolean(string key, bool value) => Values[key] = value;
        public string GetString(string key) => Values.TryGetValue(key, out var v) ? v as string : null;
        public ICollection<string> KeySet() => Values.Keys.ToList();

        public override string ToString() => "{" + string.Join(", ", Values.Select(kv => kv.Key + "=" + kv.Value)) + "}";
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// The three metrics are fixed values here, whatever the phone reports; on Android they
        /// come from the device's display.
        /// </summary>
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 2280;
        public float Density { get; set; } = 2.75f;
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;
        Uri(string text) { this.text = text; }

        public static Uri Parse(string text) => new Uri(text);
        /// <summary>
        /// The scheme here runs to the first ':' anywhere in the text. Android stops looking at a
        /// '/', '?' or '#', so "/path:x" has no scheme there.
        /// </summary>
        public string Scheme => text.Contains(':') ? text.Substring(0, text.IndexOf(':')) : null;

        /// <summary>What follows the scheme up to any fragment, decoded.</summary>
        public string SchemeSpecificPart
        {
            get
            {
                var part = text.Substring(text.IndexOf(':') + 1);
                var hash = part.IndexOf('#');
                return System.Uri.UnescapeDataString(hash >= 0 ? part.Substring(0, hash) : part);
            }
        }

        public string GetQueryParameter(string name)
        {
            // Unlike Android, the query here runs to the end of the text, so a fragment stays in
            // the last value. Opaque URIs such as mailto: are searched here too, where Android
            // throws.
            var query = text.Contains('?') ? text.Substring(text.IndexOf('?') + 1) : string.Empty;
            foreach (var pair in query.Split('&'))
            {
                var kv = pair.Split('=', 2);
                // A '+' stays '+' here, while Android's GetQueryParameter decodes it to a space.
                if (kv[0] == name) return kv.Length > 1 ? System.Uri.UnescapeDataString(kv[1]) : string.Empty;
            }
            return null;
        }

        public override string ToString() => text;
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnected => true;
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        /// <summary>Null while the phone has no network, as Android answers.</summary>
        public NetworkInfo ActiveNetworkInfo => Phone.NetworkOn ? new NetworkInfo() : null;
    }
}

namespace Android.Locations
{
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        /// <summary>
        /// Any provider other than gps gives false here; Android reports each provider's own state.
        /// </summary>
        public bool IsProviderEnabled(string provider) => provider == GpsProvider && Phone.Gps;
    }
}

namespace Android.Media
{
    public enum RingtoneType { Notification = 2 }

    public static class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type) => Android.Net.Uri.Parse("content://settings/system/notification_sound");
    }
}

namespace Android.Telephony
{
    /// <summary>Declared so the namespace exists; the app calls nothing of it.</summary>
    public class TelephonyManager : Java.Lang.Object { }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";

        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>
            /// Only android_id has a value in this stub; any other secure setting gives null, while
            /// Android returns its stored value.
            /// </summary>
            public static string GetString(Android.Content.ContentResolver resolver, string name) =>
                name == AndroidId ? Phone.AndroidId : null;
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }
    public enum LaunchMode { SingleTop = 1 }
    public enum ScreenOrientation { Portrait = 1 }
    [Flags] public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }
    [Flags] public enum PackageInfoFlags { MetaData = 0x80 }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }

        /// <summary>The app itself from its manifest, other apps from the device's installed list.</summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName == AppManifest.Package) return new PackageInfo { PackageName = packageName, VersionName = AppManifest.VersionName };
            // Other installed apps always report version 1.0 here, not their own. The flags
            // argument is ignored.
            if (Phone.InstalledApps.Contains(packageName)) return new PackageInfo { PackageName = packageName, VersionName = "1.0" };
            throw new NameNotFoundException(packageName);
        }
    }
}

namespace Android.Content
{
    [Flags] public enum ActivityFlags { NewTask = 0x10000000, SingleTop = 0x20000000 }

    public class ActivityNotFoundException : Java.Lang.Exception
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public class ContentResolver : Java.Lang.Object { }

    public class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity";
        public const string LocationService = "location";
        static readonly ContentResolver resolver = new ContentResolver();

        public virtual Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();
        public ContentResolver ContentResolver => resolver;
        public string PackageName => AppManifest.Package;
        public Android.Content.PM.PackageManager PackageManager { get; } = new Android.Content.PM.PackageManager();
        public Java.IO.File CacheDir => new Java.IO.File(Phone.DataFile("cache"));

        /// <summary>
        /// Only the connectivity and location services are answered here; other service names that
        /// Android serves give null.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case ConnectivityService: return new Android.Net.ConnectivityManager();
                case LocationService: return new Android.Locations.LocationManager();
                default: return null;
            }
        }

        public Android.Content.PM.Permission CheckSelfPermission(string permission) =>
            Phone.IsGranted(permission) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;

        /// <summary>Registers the receiver; a connectivity receiver gets the sticky broadcast at once.</summary>
        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            receiver.Filter = filter;
            Phone.Receivers.Add(receiver);
            if (filter.Action == IntentFilter.ConnectivityChange)
            {
                var sticky = new Intent(IntentFilter.ConnectivityChange);
                // It comes from the system, so it runs after what the activity itself posts meanwhile.
                Phone.RunOnMain(() => Phone.RunOnMain(() => receiver.OnReceive(this, sticky)));
                return sticky;
            }
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver) => Phone.Receivers.Remove(receiver);

        /// <summary>
        /// Starts what the intent names: this app's activity (by type, or by a scheme its intent
        /// filter declares), an app installed for the URI's scheme,
        /// or a settings screen; no match throws ActivityNotFoundException as Android does.
        /// </summary>
        public virtual void StartActivity(Intent intent)
        {
            if (intent.Component != null || Phone.LoadedTypes.SelectMany(t => t.GetCustomAttributes(typeof(Android.App.IntentFilterAttribute), false))
                    .Any(f => intent.Data != null && ((Android.App.IntentFilterAttribute)f).DataScheme == intent.Data.Scheme))
            {
                var running = Phone.CurrentActivity;
                // A running activity gets the intent through OnNewIntent whatever its launch mode
                // and the intent's flags. On Android that happens only for single-top launches or
                // matching flags.
                if (running != null && !running.IsFinishing) running.PerformNewIntent(intent);
                else Phone.StartActivityHandler?.Invoke(intent);
                return;
            }
            if (intent.Action == Intent.ActionView && intent.Data != null)
            {
                var app = HandlerOf(intent.Data.Scheme);
                if (app == null) throw new ActivityNotFoundException("No Activity found to handle Intent { act=android.intent.action.VIEW dat=" + intent.Data + " }");
                Phone.Print("opened: " + intent.Data + " (" + app + ")");
                return;
            }
            Phone.Print("opened: " + intent.Action + (intent.Data != null ? " " + intent.Data : string.Empty));
        }

        static string HandlerOf(string scheme)
        {
            switch (scheme?.ToLowerInvariant())
            {
                case "http":
                case "https": return "browser";
                case "mailto": return Installed("com.android.email");
                case "tel": return Installed("com.android.dialer");
                case "market": return Installed("com.android.vending");
                case "netspay": return Installed("com.nets.netspay");
                case "dbspaylah": return Installed("com.dbs.dbspaylah");
                default: return null;
            }
        }

        static string Installed(string package) => Phone.InstalledApps.Contains(package) ? package : null;
    }

    public class IntentFilter : Java.Lang.Object
    {
        public const string ConnectivityChange = "android.net.conn.CONNECTIVITY_CHANGE";
        public IntentFilter(string action) { Action = action; }
        public string Action { get; }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public IntentFilter Filter { get; set; }
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";

        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri data) { Action = action; Data = data; }
        public Intent(Context context, Type type) { Component = type; }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public Type Component { get; set; }
        Android.OS.Bundle extras;

        /// <summary>Null until an extra is put, as Android answers.</summary>
        public Android.OS.Bundle Extras => extras;

        public Intent PutExtra(string key, string value) { (extras ??= new Android.OS.Bundle()).PutString(key, value); return this; }
        public Intent PutExtra(string key, bool value) { (extras ??= new Android.OS.Bundle()).PutBoolean(key, value); return this; }
        public string GetStringExtra(string key) => extras?.GetString(key);
        /// <summary>
        /// The flags are dropped here. On Android they are stored on the intent and steer how the
        /// activity is started.
        /// </summary>
        public Intent SetFlags(ActivityFlags flags) => this;

        /// <summary>The intent as text, for the tray file and the device's start options.</summary>
        public string Save() => JsonSerializer.Serialize(new Dictionary<string, object>
        {
            ["action"] = Action,
            ["data"] = Data?.ToString(),
            ["component"] = Component?.AssemblyQualifiedName,
            ["extras"] = extras?.Values.ToDictionary(kv => kv.Key, kv => kv.Value is bool b ? "bool:" + b : kv.Value == null ? null : "string:" + kv.Value),
        });

        public static Intent Load(string json)
        {
            var root = JsonDocument.Parse(json).RootElement;
            var intent = new Intent(root.GetProperty("action").GetString());
            var data = root.GetProperty("data").GetString();
            if (data != null) intent.Data = Android.Net.Uri.Parse(data);
            var component = root.GetProperty("component").GetString();
            if (component != null) intent.Component = Type.GetType(component);
            if (root.GetProperty("extras").ValueKind == JsonValueKind.Object)
            {
                foreach (var extra in root.GetProperty("extras").EnumerateObject())
                {
                    var value = extra.Value.GetString();
                    if (value?.StartsWith("bool:") == true) intent.PutExtra(extra.Name, bool.Parse(value.Substring(5)));
                    else intent.PutExtra(extra.Name, value?.Substring(7));
                }
            }
            return intent;
        }
    }

    public interface ISharedPreferences
    {
        int GetInt(string key, int defValue);
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutInt(string key, int value);
        bool Commit();
    }

    /// <summary>Shared preferences kept as JSON in the app's data folder.</summary>
    public class FileSharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        readonly string file = Phone.DataFile("shared_prefs.json");
        readonly Dictionary<string, JsonElement> pending = new Dictionary<string, JsonElement>();

        Dictionary<string, JsonElement> Read() => File.Exists(file)
            ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file))
            : new Dictionary<string, JsonElement>();

        public int GetInt(string key, int defValue) => Read().TryGetValue(key, out var v) ? v.GetInt32() : defValue;
        public string GetString(string key, string defValue) => Read().TryGetValue(key, out var v) ? v.GetString() : defValue;
        /// <summary>
        /// Each Edit call returns this same object, so puts that were never committed carry over to
        /// the next editor. Android gives each Edit call its own editor.
        /// </summary>
        public ISharedPreferencesEditor Edit() => this;
        public ISharedPreferencesEditor PutString(string key, string value) { pending[key] = JsonSerializer.SerializeToElement(value); return this; }
        public ISharedPreferencesEditor PutInt(string key, int value) { pending[key] = JsonSerializer.SerializeToElement(value); return this; }

        public bool Commit()
        {
            var all = Read();
            foreach (var kv in pending) all[kv.Key] = kv.Value;
            pending.Clear();
            File.WriteAllText(file, JsonSerializer.Serialize(all));
            return true;
        }
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static Android.Content.ISharedPreferences GetDefaultSharedPreferences(Android.Content.Context context) =>
            new Android.Content.FileSharedPreferences();
    }
}

namespace Android.App
{
    using Android.Content;
    using Android.OS;

    public enum Result { Canceled = 0, Ok = -1 }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public bool AlwaysRetainTaskState { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
        public bool Exported { get; set; }
        public string Theme { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string DataScheme { get; set; }
        public string[] Categories { get; set; }
        public bool AutoVerify { get; set; }
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Service : Context { }

    public class Window : Java.Lang.Object
    {
        /// <summary>
        /// Both window flag calls do nothing in this stub; on Android they change the window's
        /// flags.
        /// </summary>
        public void ClearFlags(Android.Views.WindowManagerFlags flags) { }
        public void AddFlags(Android.Views.WindowManagerFlags flags) { }
    }

    /// <summary>An activity; stubs/Device drives its lifecycle through the Perform methods.</summary>
    public class Activity : Context
    {
        public Intent Intent { get; set; }
        public Window Window { get; } = new Window();
        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnBackPressed() => Finish();

        public void RequestPermissions(string[] permissions, int requestCode) => Phone.RequestPermissions(permissions);

        /// <summary>
        /// Stop and destroy run at once inside Finish here; Android runs them after the call
        /// returns.
        /// </summary>
        public void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            PerformStop();
            OnDestroy();
            Phone.Print("activity finished");
        }

        public void PerformCreate(Bundle state) { Phone.CurrentActivity = this; OnCreate(state); }
        public void PerformStart() => OnStart();
        public void PerformResume() => OnResume();
        public void PerformStop() => OnStop();
        public void PerformNewIntent(Intent intent) => OnNewIntent(intent);
        public void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }
}
