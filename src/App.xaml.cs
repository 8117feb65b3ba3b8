using PelteTo.DAL.SQLlite;
using PelteTo.DAL.Tables;
using PelteTo.Models;
using PelteTo.Utilities;
using PelteTo.ViewModels;
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using static PelteTo.Constants;

namespace PelteTo
{
    public partial class App : Xamarin.Forms.Application
    {
        // to store the session timeout details
        private SessionTimeHandler session;
        // Push Notification Data
        public static NotificationData NotificationData = new NotificationData();
		// Width
		public static int ScreenWidth;

		// Height
		public static int ScreenHeight;

		// Flag to keep track of authentication
		public static bool IsAuth;

		// Base Url
		public static string LinkBaseUrl;

        // User Name
        public static UserData LoggedInUser;

        // To access the database
        public static DataAccess dbUtils;

        // UserAgent IOS
        public static string LowerUserAgentIOS = "Mozilla/5.0 (iPhone; CPU iPhone OS 8_3 like Mac OS X)" +
                "AppleWebKit/600.1.4(KHTML like Gecko)Version/8.0 Mobile/ Safari/600.1.4";

        /// <summary>
        /// Kept as a string, starting at "0".
        /// </summary>
        public static string Notificationcount = "0";

        // Deep link from iOS
        public static string DeepLinkFromiOS = string.Empty;

		// Firebase analytics
		public static Firebase.Analytics.FirebaseAnalytics FirebaseAppAnalytics { get; set; }

		// To keep track of auth token at global level
		public static string AuthToken;

        // For Notification Navigation Parameter
        public static string NavigationParam;

		// To keep Check whether the main page is created or not;
		public static bool HasMenuCreated = false;

		// To keep track of firsttime load
		public static bool IsFirstTimeLoad = false;

		// To indicate app reading complete
		public static bool IsAppLoaded = false;

        // Checking update
        public static bool IsUpdateAvailable = false;

        public bool isNewWebViewControl = false;

		// DataAccess Object
		public static DataAccess DAUtil
		{
			// Created lazily on first access; not thread-synchronized.
			get
			{
				if (dbUtils == null)
				{
					dbUtils = new DataAccess();
				}

				return dbUtils;
			}
		}

        public static string AppVersion = string.Empty;

        public static string UserAgentIOS = string.Empty;

        public static bool IsPaymentGatewayAppAvailable = false;

        public static bool IsDBSPaymentGatewayAppAvailable = false;

        public static bool IsNotificationClick = false;

        public static string NotificationNavigateUrl = string.Empty;

        public static Android.Content.Context AndroidContext;
        #region Constructor

        /// <summary>
        /// Startup: fixed culture, resize-on-keyboard, then a first page that may be steered by a
        /// pending notification link.
        /// </summary>
        public App(bool isFromPushNotification)
        {
            InitializeComponent();

            // Forces en-US as the default culture for new threads so formatting does not follow
            // the device locale.
            var globalizeTimeZone = new CultureInfo("en-US");
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = globalizeTimeZone;

            App.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);


			// To keep track of app launch first time after restart
			if (!isFromPushNotification)
            {
                IsFirstTimeLoad = true;
            }
            else
            {
                Utility.LogEvent(Constants.FirebaseAnalyticsEvents.OpenNotification, "1");
            }
            // No pending notification link: open the normal page.
            if (string.IsNullOrEmpty(NavigationParam))
            {
               MainPage = new NavigationPage(new Views.SharingPage());
            }
            else
            {
                // A fresh page needs the link set as its Uri; an existing page gets it passed to
                // the web view instead.
                if (MainPage == null)
                {
					isNewWebViewControl = true;
                    MainPage = new NavigationPage(new Views.SharingPage());
                }

                #region Notification
                // Casts assume the root is a NavigationPage showing SharingPage; anything else
                // leads to a NullReferenceException.
                var page = (((MainPage as NavigationPage).CurrentPage) as Views.SharingPage);

                var hybridView = page.webVw;

                var viewModel = page.BindingContext as MainPageViewModel;
                // Refreshes the global token before the notification link is opened.
                AuthToken = viewModel.GetUserAuthToken();

                if (isNewWebViewControl)
                {
                    hybridView.Uri = NavigationParam;
                }
                else {
                   hybridView.CallNativeMethod(string.Format(Constants.PushNotification + ",{0}", NavigationParam));
                }

                #endregion
            }
            // To track the session timerout
            session = new SessionTimeHandler();
        }
        #endregion


		#region Handle Back Press For Notifications

		/// <summary>
		/// On Click On Notification
		/// </summary>
		public void HandleNotificationClick()
        {
            if (!string.IsNullOrEmpty(NavigationParam))
            {
                // Same casts as the constructor; the web view call is skipped only when webVw is
                // null.
                var page = (((MainPage as NavigationPage).CurrentPage) as Views.SharingPage);

                var hybridView = page.webVw;

                var viewModel = page.BindingContext as MainPageViewModel;
                AuthToken = viewModel.GetUserAuthToken();

                if (hybridView != null)
                {
                    hybridView.CallNativeMethod(string.Format(Constants.PushNotification + ",{0}", NavigationParam));
                }
            }
        }

        #endregion

        #region Methods

        protected override void OnStart()
        {
            // Checked on start and again on resume from the background.
            CheckSession();
        }

        // Save the timerstamp when the app goes to sleep
        protected override void OnSleep()
        {
            // One row keeps the time of the latest sleep; CheckForSessionTimeOut reads it.
            session.StoreTimeStamp();
        }

        protected override void OnResume()
        {
            CheckSession();
        }


        private void CheckSession()
        {
            // Checking the session data
            bool isTimeOut = session.CheckForSessionTimeOut();
            if (isTimeOut)
            {
                var page = (((MainPage as NavigationPage).CurrentPage) as Views.SharingPage);

                var hybridView = page.webVw;

                // Tells the web content that the session expired.
                hybridView.CallNativeMethod("SessionTimeOut");
            }
        }
        #endregion
    }
}
