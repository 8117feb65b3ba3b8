/*
 * Android entry activity that sets up the Xamarin.Forms app, turns launch intents from push
 * notifications and Firebase dynamic links into a navigation parameter on App, and hands later
 * intents to the running app. OnCreate fills static App fields (screen size, context, update and
 * installed-app flags, analytics) before LoadApplication, and GetAppInstance keeps one App per
 * activity object so OnCreate and OnNewIntent share it. MessagingCenter subscriptions let shared
 * code open the Play Store or a rating dialog whose frequency is tracked in shared preferences.
 * Facebook login runs through the callback manager: OnActivityResult forwards results, OnSuccess
 * stores the token and requests profile fields, and OnCompleted publishes a UserProfile.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Preferences;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Firebase;
using Firebase.Analytics;
using PelteTo.Models;
using Plugin.Calendars.Abstractions;
using Xamarin.Facebook;
using Xamarin.Facebook.Login;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using PelteTo.Utilities;
using Android.Telephony;
using Xamarin.Forms;
using PelteTo.Droid.Utility;
using Firebase.DynamicLinks;

namespace PelteTo.Droid
{
    [Activity(Label = "TORMENEX Singapore", Icon = "@drawable/icon", AlwaysRetainTaskState = true, LaunchMode = LaunchMode.SingleTop, Exported =true, Theme = "@style/custom", ScreenOrientation = ScreenOrientation.Portrait, MainLauncher = true, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenSize)]
    [IntentFilter(new[] { Intent.ActionView }, DataScheme = "tormenex-sg", 
        Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
        AutoVerify = true )]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity, IFacebookCallback, GraphRequest.IGraphJSONObjectCallback
    {
        // Set when a push-notification key is found in the intent extras and passed to the App
        // constructor. OnNewIntent resets it after handling, so a later intent without push keys
        // does not reuse it.
        bool isFromPushNotification = false;
        // Used only by NavigateToPlayStore; RateApp builds its store link from the Context
        // PackageName property instead.
        string packageName = "com.fennonex.tormenex";
        bool isUpdateNeeded;
        // Created in OnCreate and fed every activity result so the Facebook login manager can
        // complete its flow.
        ICallbackManager callbackManager;
        // Holds the access token from OnSuccess until OnCompleted copies it into the UserProfile,
        // so OnSuccess must run first.
        string _token;
        // Registered in OnCreate and unregistered in OnDestroy.
        NetworkReceiver networkReceiver;
        public App _app;
        // Creates the App lazily, so the flag only matters on the first call. Later calls return
        // the existing instance whatever is passed; OnNewIntent passing true still gets the App
        // built in OnCreate.
        public App GetAppInstance(bool isFromPushNotification)
        {
            if (_app == null)
            {
                _app = new App(isFromPushNotification);
                return _app;
            }
            else
            {
                return _app;
            }
        }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                // Set before LoadApplication so Forms uses these layouts for its tab bar and
                // toolbar.
                Xamarin.Forms.Platform.Android.FormsAppCompatActivity.TabLayoutResource = Resource.Layout.Tabbar;
                Xamarin.Forms.Platform.Android.FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;
                // Raw pixel values from the display metrics, not density-independent units.
                App.ScreenWidth = Resources.DisplayMetrics.WidthPixels;
                App.ScreenHeight = Resources.DisplayMetrics.HeightPixels;

                App.AndroidContext = this;
                base.OnCreate(savedInstanceState);
                RegisterMessagingCenter();
                isUpdateNeeded = CheckUpdate.NeedUpdate(this);
                App.IsUpdateAvailable = isUpdateNeeded;
                // The link is resolved asynchronously and reported to listeners scoped to this
                // activity, separately from the extras loop below.
                FirebaseDynamicLinks.Instance.GetDynamicLink(this.Intent)
                    .AddOnSuccessListener(this, new AndroidActionSuccessListener())
                    .AddOnFailureListener(this, new AndroidActionFailureListener());
                Xamarin.Forms.Forms.Init(this, savedInstanceState);

                // Package lookups done once at startup and stored on App so shared code can offer
                // these payment options.
                App.IsPaymentGatewayAppAvailable = IsAppInstalled("com.nets.netspay");
                App.IsDBSPaymentGatewayAppAvailable = IsAppInstalled("com.dbs.dbspaylah");
                networkReceiver = new NetworkReceiver();
                // Registered at runtime for the connectivity-change broadcast action.
                this.RegisterReceiver(networkReceiver, new Android.Content.IntentFilter("android.net.conn.CONNECTIVITY_CHANGE"));
                if (Intent.Extras != null)
                {
                    foreach (string key in Intent.Extras.KeySet())
                    {
                        // A push key is checked first and ends the loop at once. Dynamic-link keys
                        // do not break, so the last matching key decides NavigationParam. Missing
                        // extras default to type "0" and empty strings.
                        if (key.Contains("google.message_id") || key.Contains(Constants.PushNotification))
                        {
                            isFromPushNotification = true;
                            App.NotificationData.Type = Intent.GetStringExtra(Constants.PnType) ?? "0";
                            App.NotificationData.ReturnUrl = Intent.GetStringExtra(Constants.ReturnUrl) ?? string.Empty;
                            App.NotificationData.MulticastId = Intent.GetStringExtra(Constants.MulticastId) ?? string.Empty;
                            App.NavigationParam = Utilities.Utility.CreateNavigationUrl(App.NotificationData.Type, App.NotificationData.ReturnUrl, App.NotificationData.MulticastId, string.Empty);
                            break;
                        }
                        if (key.Contains("com.google.firebase.dynamiclinks.DYNAMIC_LINK_DATA") && Intent.Data != null)
                        {
                            string url = Intent.Data.SchemeSpecificPart;
                            if (!url.Contains("https:"))
                            {
                                App.NavigationParam = "https:" + url;
                            }
                            else
                            {
                                App.NavigationParam = url;
                            }
                            if (url.Contains("?"))
                            {
                                // Split yields the segment after the first "?". Any further "?"
                                // characters end up in later segments and are dropped. The query is
                                // passed as the deep-link parameter, appended as given.
                                App.NavigationParam = Utilities.Utility.CreateNavigationUrl(string.Empty, string.Empty, string.Empty, url.Split(Char.Parse("?"))[1]);
                            }
                        }
                    }
                }
                // Stored on App so shared code can log analytics events.
                App.FirebaseAppAnalytics = FirebaseAnalytics.GetInstance(this);
                FirebaseApp.InitializeApp(this);
                // Builds the single App with the push flag gathered above; LoadApplication then
                // hands it to Forms.
                _app = GetAppInstance(isFromPushNotification);
                LoadApplication(_app);
                // From Lollipop on, clearing the translucent status flag and drawing system bar
                // backgrounds lets the app colour the status bar.
                if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                {
                    Window.ClearFlags(WindowManagerFlags.TranslucentStatus);
                    Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
                }

                CheckIfNotificationAllowed();
                // Facebook setup failures are only written to the console and do not stop startup.
                // Any other exception goes to the outer catch, which logs it and leaves the rest
                // of OnCreate undone.
                try
                {
                    callbackManager = CallbackManagerFactory.Create();
                    LoginManager.Instance.RegisterCallback(callbackManager, this);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.StackTrace);
                }
            }
            catch (Exception e)
            {
                Utilities.Utility.LogErrorDetails(e);
            }
        }
        // Runs when the SingleTop activity is relaunched. Unlike OnCreate, a deep link is
        // published raw over MessagingCenter instead of being stored in NavigationParam, and the
        // bare custom-scheme URI with nothing after it is ignored.
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
           

            if (intent?.Data != null && !intent.Data.ToString().Equals("tormenex-sg://"))
            {
                string deepLinkUrl = intent.Data.ToString();
                MessagingCenter.Send(deepLinkUrl, "OpenDynamicLinkRedirectUrl");
            }
            if (intent.Extras != null)
            {
                foreach (string key in intent.Extras.KeySet())
                {
                    if (key.Contains("google.message_id") || key.Contains(Constants.PushNotification))
                    {
                        isFromPushNotification = true;
                        App.NotificationData.Type = intent.GetStringExtra(Constants.PnType) ?? "0";
                        App.NotificationData.ReturnUrl = intent.GetStringExtra(Constants.ReturnUrl) ?? string.Empty;
                        App.NotificationData.MulticastId = intent.GetStringExtra(Constants.MulticastId) ?? string.Empty;
                        App.NavigationParam = Utilities.Utility.CreateNavigationUrl(App.NotificationData.Type, App.NotificationData.ReturnUrl, App.NotificationData.MulticastId, string.Empty);
                        break;
                    }
                }
                // The existing App handles the notification using the NotificationData just filled
                // in.
                if (isFromPushNotification)
                {
                    var currentApp = GetAppInstance(isFromPushNotification);
                    currentApp.HandleNotificationClick();
                    isFromPushNotification = false;
                }
            }
        }
        protected override void OnStart()
        {
            base.OnStart();
            // Checked on every start: if fine location is missing, both coarse and fine are
            // requested. Notification permission is requested only on API 33 (Tiramisu) and later.
            // Both requests use code 0, and their results are not read here.
            if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessFineLocation) != Permission.Granted)
            {
                ActivityCompat.RequestPermissions(this, new string[] { Android.Manifest.Permission.AccessCoarseLocation, Android.Manifest.Permission.AccessFineLocation }, 0);
            }
            string[]
                permissions =
                    {
                        Android.Manifest.Permission.PostNotifications
                    };

            if (Build.VERSION.SdkInt < BuildVersionCodes.Tiramisu)
                return;
            if (this.CheckSelfPermission(Android.Manifest.Permission.PostNotifications) != Permission.Granted)
                this.RequestPermissions(permissions, 0);
        }
        protected override void OnDestroy()
        {
            // An IllegalStateException from either call is ignored; if UnregisterReceiver throws
            // it, base.OnDestroy is skipped.
            try
            {
                UnregisterReceiver(networkReceiver);
                base.OnDestroy();
            }
            catch (Java.Lang.IllegalStateException)
            {
            }
        }
        // Logs on each creation whether the user currently allows notifications.
        private void CheckIfNotificationAllowed()
        {
            var isNotificationEnabled = NotificationsUtils.IsNotificationEnabled(this);
            Utilities.Utility.LogUserUnsubscribed(isNotificationEnabled);
        }
        private void NavigateToPlayStore()
        {
            // The market: URI opens the store app; if no activity can handle it, the web listing
            // is opened instead.
            try
            {
                StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + packageName)));
            }
            catch (ActivityNotFoundException)
            {
                StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("https://play.google.com/store/apps/details?id=" + packageName)));
            }
        }
        // Subscriptions are keyed to this activity. "NavigateToPlayStore" acts only on the payload
        // "Y", while any "ShowRatingDialog" payload starts the rating flow.
        private void RegisterMessagingCenter()
        {
            MessagingCenter.Subscribe<string>(this, "NavigateToPlayStore", (flag) =>
            {
                if (flag.ToString() == "Y")
                {
                    NavigateToPlayStore();
                }
            });
            MessagingCenter.Subscribe<string>(this, "ShowRatingDialog", (flag) =>
            {
                RatingPopUpShow();
            });
        }
        // A call counter and a start date in default shared preferences decide when to show the
        // dialog. Counter 0 shows it and stores the date; counters 1 and 2 show nothing unless 180
        // days have passed; counter 3 shows it again, so calls 1, 4, 7 and so on show it. Only the
        // first and the time-based branches reset the date. The counter always grows and Commit
        // writes synchronously.
        public void RatingPopUpShow()
        {
            var prefs = PreferenceManager.GetDefaultSharedPreferences(this);
            var editor = prefs.Edit();
            var app_rated_order = prefs.GetInt("First_App_Order", 0);
            var startTime = prefs.GetString("FirstLaunchDate", String.Empty);
            var timeDiff = 0L;
            // 15552000000 is 180 days × 86,400 seconds × 1,000, i.e. 180 days in milliseconds,
            // matching the TotalMilliseconds value that GetTimeDiffInMilliseconds returns.
            var rating_after_6_months = 15552000000L;
            if (!string.IsNullOrEmpty(startTime))
            {
                // The stored string came from DateTime.Now.ToString under the current culture and
                // is parsed back with it.
                DateTime startDate = DateTime.Parse(startTime);
                timeDiff = GetTimeDiffInMilliseconds(startDate);
            }
            if (app_rated_order == 0)
            {
                RateApp();
                startTime = System.DateTime.Now.ToString();
                editor.PutString("FirstLaunchDate", startTime);
            }
            else if (app_rated_order % 3 == 0)
            {
                RateApp();
            }
            else if (timeDiff >= rating_after_6_months)
            {
                RateApp();
                startTime = System.DateTime.Now.ToString();
                editor.PutString("FirstLaunchDate", startTime);
            }
            app_rated_order++;
            editor.PutInt("First_App_Order", app_rated_order);
            editor.Commit();
        }
        // Returns the milliseconds elapsed since the given time, rounded by Convert.ToInt64, and
        // negative if that time lies ahead. A conversion exception yields 0, which never reaches
        // the 180-day threshold.
        public long GetTimeDiffInMilliseconds(DateTime startTimer)
        {
            try
            {
                DateTime endTimer = DateTime.Now;
                TimeSpan diffResult = endTimer - startTimer;
                long milliseconds = System.Convert.ToInt64(diffResult.TotalMilliseconds);
                return milliseconds;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        // Any change on the five-star bar opens the store listing and closes the dialog; the
        // chosen rating itself is not used. "Remind me Later" only closes the dialog, and
        // SetCancelable(false) stops the back button or an outside tap from dismissing it.
        public void RateApp()
        {
            var playStoreUrl = "market://details?id=" + PackageName;
            var alert = new AlertDialog.Builder(this).Create();
            var appRateDialog = Android.Views.LayoutInflater.From(this).Inflate(Resource.Layout.RatingBoarder, null);
            var ratingBar = appRateDialog.FindViewById<RatingBar>(Resource.Id.ratingBar);
            ratingBar.IsIndicator = false;
            ratingBar.Max = 5;
            ratingBar.NumStars = 5;
            ratingBar.StepSize = 1.0f;
            ratingBar.RatingBarChange += (o, e) =>
            {
                // rating changed here
                var uri = Android.Net.Uri.Parse(playStoreUrl);
                var browserIntent = new Intent(Intent.ActionView, uri);
                browserIntent.SetFlags(ActivityFlags.NewTask);
                StartActivity(browserIntent);
                alert.Dismiss();
            };
            alert.SetView(appRateDialog);
            alert.SetButton("Remind me Later", (s, ev) =>
            {
                return;
            });
            alert.Show();
            alert.SetCancelable(false);
        }
        // GetPackageInfo throws NameNotFoundException when the package is absent, which is read as
        // not installed.
        private bool IsAppInstalled(string packageName)
        {
            PackageManager pm = PackageManager;
            bool installed = false;
            try
            {
                pm.GetPackageInfo(packageName, PackageInfoFlags.MetaData);
                installed = true;
            }
            catch (PackageManager.NameNotFoundException)
            {
                installed = false;
            }

            return installed;
        }
        // The cancel and error callbacks only log, so shared code receives no message in those
        // cases.
        public void OnCancel()
        {
            Console.WriteLine("OnCancel");
        }

        public void OnError(FacebookException error)
        {
            Console.WriteLine("OnError");
        }

        // Adds request logging to the SDK, keeps the token, and starts a Graph "me" request for
        // the listed fields; its response arrives in OnCompleted because this class is the JSON
        // callback.
        public void OnSuccess(Java.Lang.Object result)
        {
            Console.WriteLine("fb login success");

            FacebookSdk.AddLoggingBehavior(LoggingBehavior.Requests);
            var loginResult = result as LoginResult;
            _token = loginResult.AccessToken.Token;
            var graphRequest = GraphRequest.NewMeRequest(loginResult.AccessToken, this);
            Bundle parameters = new Bundle();

            parameters.PutString("fields", "id, name, email, first_name, last_name");
            graphRequest.Parameters = parameters;
            graphRequest.ExecuteAsync();
        }
        // Each field is read only if present and otherwise stays empty; getValueForKey can return
        // null on a JSON error. The result is published as "FBLoginDetails".
        public void OnCompleted(Org.Json.JSONObject @object, GraphResponse response)
        {
            Console.WriteLine("OnCompleted");
            var id = string.Empty; var email = string.Empty; var firstName = string.Empty; var lastName = string.Empty;
            if (@object.Has("id"))
            {
                id = getValueForKey(@object, "id");
            }
            if (@object.Has("email"))
            {
                email = getValueForKey(@object, "email");
            }
            if (@object.Has("first_name"))
            {
                firstName = getValueForKey(@object, "first_name");
            }
            if (@object.Has("last_name"))
            {
                lastName = getValueForKey(@object, "last_name");
            }
            var userProfile = new UserProfile()
            {
                AuthToken = _token,
                Id = id,
                Email = email,
                FirstName = firstName,
                LastName = lastName
            };
            MessagingCenter.Send(userProfile, "FBLoginDetails");
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // Forwarded to the Facebook callback manager first so a login result is processed
            // before the base class handles it.
            callbackManager.OnActivityResult(requestCode, (int)resultCode, data);
            base.OnActivityResult(requestCode, resultCode, data);
        }

        // Returns the value coerced to a string, an empty string if that is null, and null when
        // the object is null or reading the key throws a JSONException.
        public string getValueForKey(Org.Json.JSONObject obj, string key)
        {
            if (obj != null)
            {
                try
                {
                    var value = obj.GetString(key);
                    return value ?? string.Empty;
                }
                catch (Org.Json.JSONException e)
                {
                    Console.WriteLine(e.StackTrace);
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
    }
}
