// Stand-ins for the Android-only services: Firebase (App, Analytics, Crashlytics, Messaging,
// DynamicLinks), Google Play services tasks, the Facebook SDK (sign-in completes with the profile
// typed at the device; no sign-in service is rebuilt), Plugin.Permissions and Plugin.Calendars.
// Analytics, crash log and app events print one line each.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PhoneHost;

namespace Android.Gms.Tasks
{
    public interface IOnSuccessListener { void OnSuccess(Java.Lang.Object result); }
    public interface IOnFailureListener { void OnFailure(Java.Lang.Exception e); }

    /// <summary>A finished task; listeners run on the main thread while their activity lives.</summary>
    public class Task : Java.Lang.Object
    {
        readonly Java.Lang.Object result;
        readonly Java.Lang.Exception error;

        public Task(Java.Lang.Object result, Java.Lang.Exception error) { this.result = result; this.error = error; }

        public Task AddOnSuccessListener(Android.App.Activity activity, IOnSuccessListener listener)
        {
            if (error == null) Phone.RunOnMain(() => { if (!activity.IsFinishing) listener.OnSuccess(result); });
            return this;
        }

        public Task AddOnFailureListener(Android.App.Activity activity, IOnFailureListener listener)
        {
            if (error != null) Phone.RunOnMain(() => { if (!activity.IsFinishing) listener.OnFailure(error); });
            return this;
        }
    }
}

namespace Firebase
{
    public class FirebaseApp : Java.Lang.Object
    {
        /// <summary>
        /// This returns a new instance on every call and reads no configuration, while Firebase
        /// initializes the default app once and then reuses it.
        /// </summary>
        public static FirebaseApp InitializeApp(Android.Content.Context context) => new FirebaseApp();
    }
}

namespace Firebase.Analytics
{
    public class FirebaseAnalytics : Java.Lang.Object
    {
        /// <summary>
        /// A new instance is made on every call, while Firebase hands back one shared instance.
        /// </summary>
        public static FirebaseAnalytics GetInstance(Android.Content.Context context) => new FirebaseAnalytics();
        /// <summary>
        /// The event is printed with the bundle and nothing is sent.
        /// </summary>
        public void LogEvent(string name, Android.OS.Bundle parameters) => Phone.Print("analytics: " + name + " " + parameters);
    }
}

namespace Firebase.Crashlytics
{
    public class FirebaseCrashlytics : Java.Lang.Object
    {
        public static FirebaseCrashlytics Instance { get; } = new FirebaseCrashlytics();
        public void Log(string message) => Phone.Print("crashlytics log: " + message);
        /// <summary>
        /// Only the exception's message is printed, not the stack trace.
        /// </summary>
        public void RecordException(Java.Lang.Throwable throwable) => Phone.Print("crashlytics exception: " + throwable.Message);
    }
}

namespace Firebase.Messaging
{
    public class RemoteMessage : Java.Lang.Object
    {
        public RemoteMessage(IDictionary<string, string> data) { Data = data; }
        public IDictionary<string, string> Data { get; }
    }

    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnNewToken(string token) { }
        public virtual void OnMessageReceived(RemoteMessage message) { }
    }
}

namespace Firebase.DynamicLinks
{
    public class PendingDynamicLinkData : Java.Lang.Object
    {
        public Android.Net.Uri Link { get; set; }
    }

    public class FirebaseDynamicLinks : Java.Lang.Object
    {
        public const string DynamicLinkData = "com.google.firebase.dynamiclinks.DYNAMIC_LINK_DATA";
        public static FirebaseDynamicLinks Instance { get; } = new FirebaseDynamicLinks();

        /// <summary>
        /// The deep link of the intent: a short link's "link" parameter, or the link itself.
        /// No link gives a null result, as Firebase answers.
        /// </summary>
        public Android.Gms.Tasks.Task GetDynamicLink(Android.Content.Intent intent)
        {
            var data = intent?.Data;
            if (data == null || intent.Extras == null || !intent.Extras.KeySet().Contains(DynamicLinkData))
                return new Android.Gms.Tasks.Task(null, null);
            var link = data.GetQueryParameter("link");
            return new Android.Gms.Tasks.Task(new PendingDynamicLinkData { Link = link != null ? Android.Net.Uri.Parse(link) : data }, null);
        }
    }
}

namespace Xamarin.Facebook
{
    using Android.Content;

    public enum LoggingBehavior { Requests }

    public class FacebookException : Java.Lang.Exception
    {
        public FacebookException(string message) : base(message) { }
    }

    public static class FacebookSdk
    {
        /// <summary>
        /// The body is empty, so no logging behavior is turned on, unlike the Facebook SDK, which
        /// adds it to its enabled set.
        /// </summary>
        public static void AddLoggingBehavior(LoggingBehavior behavior) { }
    }

    public interface IFacebookCallback
    {
        void OnCancel();
        void OnError(FacebookException error);
        void OnSuccess(Java.Lang.Object result);
    }

    public interface ICallbackManager
    {
        bool OnActivityResult(int requestCode, int resultCode, Intent data);
    }

    public static class CallbackManagerFactory
    {
        public static ICallbackManager Create() => new Login.LoginCallbackManager();
    }

    /// <summary>A token the sign-in stand-in issued, with the profile it was issued for.</summary>
    public class AccessToken : Java.Lang.Object
    {
        public AccessToken(string token, IDictionary<string, string> profile) { Token = token; Profile = profile; }
        public string Token { get; }
        internal IDictionary<string, string> Profile { get; }
    }

    public class GraphResponse : Java.Lang.Object { }

    public class GraphRequest : Java.Lang.Object
    {
        public interface IGraphJSONObjectCallback { void OnCompleted(Org.Json.JSONObject obj, GraphResponse response); }

        readonly AccessToken token;
        readonly IGraphJSONObjectCallback callback;

        GraphRequest(AccessToken token, IGraphJSONObjectCallback callback) { this.token = token; this.callback = callback; }

        public Android.OS.Bundle Parameters { get; set; }

        public static GraphRequest NewMeRequest(AccessToken token, IGraphJSONObjectCallback callback) => new GraphRequest(token, callback);

        /// <summary>Answers the fields asked for that the signed-in profile holds.</summary>
        public void ExecuteAsync()
        {
            var fields = (Parameters?.GetString("fields") ?? "id").Split(',').Select(f => f.Trim());
            var profile = new Dictionary<string, string>(token.Profile);
            if (!profile.ContainsKey("name") && profile.ContainsKey("first_name")) profile["name"] = (profile["first_name"] + " " + profile.GetValueOrDefault("last_name")).Trim();
            var answer = fields.Where(profile.ContainsKey).ToDictionary(f => f, f => profile[f]);
            Phone.Print("facebook: graph me-request for " + string.Join(",", fields));
            Phone.RunOnMain(() => callback.OnCompleted(new Org.Json.JSONObject(answer), new GraphResponse()));
        }
    }
}

namespace Xamarin.Facebook.Login
{
    using Android.App;
    using Android.Content;

    public class LoginResult : Java.Lang.Object
    {
        public LoginResult(AccessToken token) { AccessToken = token; }
        public AccessToken AccessToken { get; }
    }

    public class LoginCallbackManager : ICallbackManager
    {
        public const int LoginRequestCode = 64206;
        internal IFacebookCallback Callback;

        /// <summary>Finishes the sign-in that the activity's result carries.</summary>
        public bool OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            if (requestCode != LoginRequestCode || Callback == null) return false;
            if (resultCode != (int)Result.Ok)
            {
                Callback.OnCancel();
                return true;
            }
            var profile = data.Extras.KeySet().ToDictionary(k => k, k => data.GetStringExtra(k));
            Callback.OnSuccess(new LoginResult(new AccessToken("fb-" + Guid.NewGuid().ToString("N"), profile)));
            return true;
        }
    }

    public class LoginManager : Java.Lang.Object
    {
        public static LoginManager Instance { get; } = new LoginManager();
        Activity signingIn;

        public void RegisterCallback(ICallbackManager manager, IFacebookCallback callback) => ((LoginCallbackManager)manager).Callback = callback;
        /// <summary>
        /// This only prints a line, while the Facebook SDK also clears the current access token and
        /// profile.
        /// </summary>
        public void LogOut() => Phone.Print("facebook: signed out");

        public void LogInWithReadPermissions(Activity activity, ICollection<string> permissions)
        {
            signingIn = activity;
            Phone.Print("facebook: sign-in asked for " + string.Join(", ", permissions));
        }

        /// <summary>The device finishes the sign-in with the profile typed there, or null for cancel; false when none was started.</summary>
        public bool Finish(IDictionary<string, string> profile)
        {
            var activity = signingIn;
            if (activity == null) return false;
            signingIn = null;
            var data = new Intent("com.facebook.LOGIN");
            foreach (var kv in profile ?? new Dictionary<string, string>()) data.PutExtra(kv.Key, kv.Value);
            activity.PerformActivityResult(LoginCallbackManager.LoginRequestCode, profile != null ? Result.Ok : Result.Canceled, data);
            return true;
        }
    }
}

namespace Xamarin.Facebook.AppEvents
{
    public static class AppEventsConstants
    {
        public const string EventNameViewedContent = "fb_mobile_content_view";
        public const string EventNameAddedToCart = "fb_mobile_add_to_cart";
        public const string EventNameCompletedRegistration = "fb_mobile_complete_registration";
        public const string EventNameInitiatedCheckout = "fb_mobile_initiated_checkout";
        public const string EventParameterContent = "fb_content";
        public const string EventParameterContentId = "fb_content_id";
        public const string EventParameterContentType = "fb_content_type";
        public const string EventParameterCurrency = "fb_currency";
        public const string EventParameterNumItems = "fb_num_items";
        public const string EventParameterPaymentInfoAvailable = "fb_payment_info_available";
        public const string EventParameterRegistrationMethod = "fb_registration_method";
    }

    public class AppEventsLogger : Java.Lang.Object
    {
        public static AppEventsLogger NewLogger(Android.Content.Context context) => new AppEventsLogger();
        public void LogEvent(string name, Android.OS.Bundle parameters) => Phone.Print("app event: " + name + " " + parameters);
        public void LogEvent(string name, double valueToSum, Android.OS.Bundle parameters) => Phone.Print("app event: " + name + " " + valueToSum + " " + parameters);
        public void LogPurchase(Java.Math.BigDecimal amount, Java.Util.Currency currency, Android.OS.Bundle parameters) =>
            Phone.Print("app event: purchase " + amount + " " + currency + " " + parameters);
    }
}

namespace Xamarin.Facebook.Applinks
{
    /// <summary>Declared so the namespace exists; the app calls nothing of it.</summary>
    public class AppLinkData : Java.Lang.Object { }
}

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Location = 4 }
    public enum PermissionStatus { Denied = 0, Granted = 2, Unknown = 4 }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
        bool OpenAppSettings();
    }
}

namespace Plugin.Permissions
{
    using Plugin.Permissions.Abstractions;

    public static class CrossPermissions
    {
        public static IPermissions Current { get; } = new DevicePermissions();
    }

    /// <summary>
    /// The device's permission store for Location (coarse and fine): never asked for is Unknown, refused
    /// is Denied; a request when not granted waits for the device's answer.
    /// </summary>
    class DevicePermissions : IPermissions
    {
        static readonly HashSet<string> refused = new HashSet<string>();

        static PermissionStatus Status(Permission permission)
        {
            var names = Phone.LocationPermissions;
            if (names.All(Phone.IsGranted)) return PermissionStatus.Granted;
            return names.Any(refused.Contains) ? PermissionStatus.Denied : PermissionStatus.Unknown;
        }

        /// <summary>
        /// The permission argument is ignored: every status is worked out from the two location
        /// permissions alone.
        /// </summary>
        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) => Task.FromResult(Status(permission));

        public async Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var result = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions)
            {
                if (Status(permission) != PermissionStatus.Granted)
                {
                    var allowed = await Phone.Ask("permission request " + permission);
                    foreach (var name in Phone.LocationPermissions)
                    {
                        if (allowed) Phone.DeniedPermissions.Remove(name);
                        else refused.Add(name);
                    }
                }
                result[permission] = Status(permission);
            }
            return result;
        }

        public bool OpenAppSettings()
        {
            // This prints the settings action instead of opening the app's settings screen.
            Phone.Print("opened: " + Android.Provider.Settings.ActionApplicationDetailsSettings + " package:" + Android.AppManifest.Package);
            return true;
        }
    }
}

namespace Plugin.Calendars.Abstractions
{
    public class Calendar
    {
        public string Name { get; set; }
        public bool CanEditEvents { get; set; }
    }

    public class CalendarEventReminder { }

    public class CalendarEvent
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public IList<CalendarEventReminder> Reminders { get; set; }
    }

    public interface ICalendars
    {
        Task<IList<Calendar>> GetCalendarsAsync();
        Task AddOrUpdateEventAsync(Calendar calendar, CalendarEvent calendarEvent);
    }
}

namespace Plugin.Calendars
{
    using Plugin.Calendars.Abstractions;

    public static class CrossCalendars
    {
        public static ICalendars Current { get; } = new DeviceCalendars();
    }

    /// <summary>The device's calendars, as its start option sets them: editable, read-only or none.</summary>
    class DeviceCalendars : ICalendars
    {
        IList<Calendar> calendars;

        public Task<IList<Calendar>> GetCalendarsAsync()
        {
            // The list is built on the first call and cached, so a later change to Phone.Calendars
            // does not change what this returns.
            calendars ??= Phone.Calendars == "editable" ? new List<Calendar> { new Calendar { Name = "Personal", CanEditEvents = true } }
                : Phone.Calendars == "read-only" ? new List<Calendar> { new Calendar { Name = "Holidays", CanEditEvents = false } }
                : new List<Calendar>();
            return Task.FromResult(calendars);
        }

        public Task AddOrUpdateEventAsync(Calendar calendar, CalendarEvent e)
        {
            if (!calendar.CanEditEvents) throw new UnauthorizedAccessException("calendar " + calendar.Name + " is read-only");
            Phone.Print("calendar: added \"" + e.Name + "\" to " + calendar.Name + ", " + e.Start.ToString("yyyy-MM-dd HH:mm") + " to "
                + e.End.ToString("yyyy-MM-dd HH:mm") + " local, at " + e.Location + ": " + e.Description + ", " + (e.Reminders?.Count ?? 0) + " reminder(s)");
            return Task.CompletedTask;
        }
    }
}
