namespace PelteTo
{
	/// <summary>
	/// App-wide URLs, bridge message keys and settings; many are mutable statics.
	/// </summary>
	public class Constants
	{
        // Default Landing page URL; the PELTETO_SITE_URL setting points the app at another site
        public static string LandingPageUrl = System.Environment.GetEnvironmentVariable("PELTETO_SITE_URL") ?? "https://www.restaurant-shop.example";

		// Web api request url
		public static string ServiceBaseUrl = LandingPageUrl +
            "/api/MobileApp/AppMenu?orderMode=1&restaurantId=&channel=2&cartId=&propertiesToReturn=0";

        // Firebase Token Post URL
        public static string AuthTokenPostUrl = LandingPageUrl +
            "/api/MobileApp/SetFirebaseRegistrationId";

        // Constants
        public static string CouponUrl = "/Coupon";

		// Session timeout in minutes
		public static int TimeOut = 120; //2 hours

		public static string SignOutUrl = "/LoginState/AppSignOut";

		public static string MyAccountUrl = "/MyAccount";

		public static string LoginUrl = "/Login";

		// Sign In Text
		public static string SignInText = "Sign In";

		// Sign Out text
		public static string SignOutText = "Sign Out";

		// Warning Message
		public static string WarningMessage = "Another Back Press Will Close This App";

		// DineIn
		public static string DineIn = "DINE IN";

		// Json Response
		public struct JsResponse
		{
			/// <summary>
			/// Keys exchanged with the web page through the hybrid view bridge; they must match the
			/// page's names exactly.
			/// </summary>
			public const string AuthSignature = "AuthSignature";

			public const string SignInName = "signInName";

			//To know it's triggered from hamburgerslider
			public const string IsHamburgerSliderClick = "isHamburgerSliderClick";

			// Mail Clicked
			public const string MailToLinkClick = "MailToLinkClick";

			// Open new webview
			public const string OpenNewTab = "OpenNewTab";

			// To open phone number
			public const string OpenPhoneNumber = "isPhoneNoClick";

            // Open PDF
            public const string Openpdf = "Openpdf";

            // To Track OrderId
            public const string OrderId = "OrderId";

			// To Track the current UnreadNotification Count
			public const string UnreadNotificationCount = "unreadNotificationCount";

            /// <summary>
            /// Key name differs from the constant name; the string is what is matched.
            /// </summary>
            public const string addEventToCalendar = "addEventToPrimaryCalendar";

            // If the bank app available in the device while clicking the pay in the web app to open the payment url in the app
            public const string OpenPaymentGatewayInApp = "QRData";
            
            // If the bank app available in the device while clicking the pay in the web app to open the dbs Onetime payment url in the app
            public const string OpenDBSPaymentGatewayInApp = "txnrefId";
            
            // If the bank app available in the device while clicking the pay in the web app to open the dbs Express Checkout url in the app
            public const string OpenDBSPaymentGatewayExpressCheckoutInApp = "ExpressCheckoutPaylah";
            
            // To hide header and footer section
            public const string HideNativeSection = "HideNativeSection";

            // To login with facebook
            public const string SignInWithFB = "signInWithFB";
            // On FB Login
            public const string AfterFBSignInFromApp = "AfterFBSignInFromApp";
            /// <summary>
            /// Event names are matched as written, mixed case included.
            /// </summary>
            public const string Purchase = "Purchase";
            public const string Complete_Registration = "Complete_Registration";
            public const string Initiate_Checkout = "Initiate_Checkout";
            public const string Add_To_Cart = "add_to_cart";

            public const string View_Content = "view_content";
        }

        // Notification parameters
        public struct NotificationOreo
		{
			/// <summary>
			/// Android notification channel id; changing it makes a new channel and drops the old
			/// channel settings.
			/// </summary>
			public const string ChannelId = "com.example.OrderServ.RestaurantDroid";

			public const string ChannelName = "ChannelName";
		}

        // Firebase Analytics
        public struct FirebaseAnalyticsEvents
        {
            /// <summary>
            /// Analytics event names; renaming splits reported data.
            /// </summary>
            public const string TrackOrderPlaced = "TrackOrderPlaced";

            public const string UnSubscribedNotification = "Unsubscribed Notification";

            public const string AppVersionUpdateClick = "AppVersion_Update_Click";

            public const string ReceivedPushNotification = "ReceivedPushNotification";

            public const string OpenNotification = "OpenNotification";
        }

        // If the bank app available in the device while clicking the pay in the web app to open the payment url in the app
        public const string PaymentGatewayURL = "netspay://payment/?source=com.nets.netspay&urlscheme=restaurant-sg&qrdata=";

        // If the dbs bank app available in the device while clicking the pay in the web app to open the payment url in the android app
        public const string DBSOnTimePaymentGatewayAndroidURL = "dbspaylah://com.dbs.paylah/?txnrefId=";
        
        // If the dbs bank app available in the device while clicking the pay in the web app to open the payment url in the ios app
        public const string DBSOneTimePaymentGatewayIOSURL = "dbspaylah://?txnrefId=";
        
        // If the dbs express checkout bank app available in the device while clicking the pay in the web app to open the payment url in the android app
        public const string DBSExpressCheckOutPaymentGatewayAndroidURL = "dbspaylah://com.dbs.paylah/";
        
        // If the dbs express checkout bank app available in the device while clicking the pay in the web app to open the payment url in the ios app
        public const string DBSExpressCheckOutPaymentGatewayIOSURL = "dbspaylah://";

        // Payment page url to initiate the payment
        public static string PaymentPageUrl = "/Checkout?b=pay";

        // Facebook App Name for IOS integration.
        public const string FacebookiOSAppName = "Restaurant SG";

        // Facebook App Id for IOS integration.
        public const string FacebookiOSAppId = "YOUR_FACEBOOK_APP_ID";

        // App Id
        public const string IOSAppID = "com.example.restaurantsg";

        // Anonymous user check
        public static string AnonymousUserCheck = "##anonymousOrderServ##";

        // User profile text
        public static string UserProfileText = "User profile";

        //Facebook Login URL
        public static string FacebookLoginUrl = LandingPageUrl + "/Login/AppSignInWithFacebook";



        /// <summary>
        /// Keys below, from img_url to multicast_id, are push payload field names.
        /// </summary>
        public static string OK = "Ok";

        public static string Cancel = "Cancel";

        public static string ImageURL = "img_url";

        public static string LargeImageURL = "img_large_url";

        public static string Title = "title";

        public static string Body = "body";

        public static string PushNotificationRedirect = "Notification";

        public static string PnType = "pn_type";

        public static string ReturnUrl = "returnURL";

        public static string MulticastId = "multicast_id";

        // Navigate to mobile app
        public static string NavigateToMobileApp = "Redirection/NavigateToMobileApp";

        // Push Notification
        public static string PushNotification = "PushNotification";

        // When app is loaded for firsttime auto checking for update prompt
        public static string AppStoreURL = "https://itunes.apple.com/sg/app/restaurant-delivery/idYOUR_APP_STORE_ID?mt=8";

        // Android Package Name
        public const string AndroidPackageName = "com.example.restaurant";

        // Facebook Profile User Data
        public static string FBProfile = string.Empty;

        // Email Permission
        public static string EMAIL = "email";

		// public_profile
		public static string PUBLIC_PROFILE = "public_profile";
    }
}
