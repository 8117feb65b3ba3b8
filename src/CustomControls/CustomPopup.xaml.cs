/*
 * Shows a notification popup whose header, image and text are bindable strings, and wires three
 * tap recognizers in the constructor to the background, Cancel and OK elements. Cancel and OK
 * slide the view up off screen by App.ScreenHeight, while a background tap slides it left by
 * App.ScreenWidth and keeps its vertical offset. Before hiding, OK takes the SharingPage on top of
 * the navigation stack, stores its view model's auth token in App.AuthToken and sends a push deep
 * link to that page's web view.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PelteTo.Views;
using PelteTo.ViewModels;
using PelteTo.Utilities;

namespace PelteTo.CustomControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomPopup : ContentView
    {
        /// <summary>
        /// No default value is given, so each property starts as null until XAML or code sets it.
        /// </summary>
        public static readonly BindableProperty NotificationHeaderProperty =
BindableProperty.Create(propertyName: "NotificationHeader", returnType: typeof(string), declaringType: typeof(CustomPopup));

        public static readonly BindableProperty NotificationImageProperty =
    BindableProperty.Create(propertyName: "NotificationImage", returnType: typeof(string), declaringType: typeof(CustomPopup));

        public static readonly BindableProperty NotificationTextProperty =
BindableProperty.Create(propertyName: "NotificationText", returnType: typeof(string), declaringType: typeof(CustomPopup));

        TapGestureRecognizer tapGestureOutsidePopup;
        TapGestureRecognizer tapGestureCancelButton;
        TapGestureRecognizer tapGestureOkButton;
        public CustomPopup()
        {
            // This must run first because it creates BackgroundImage, CancelButton and OkButton,
            // which the recognizers below attach to.
            InitializeComponent();
            tapGestureOutsidePopup = new TapGestureRecognizer();
            tapGestureOutsidePopup.Tapped += OnTapped;
            BackgroundImage.GestureRecognizers.Add(tapGestureOutsidePopup);

            tapGestureCancelButton = new TapGestureRecognizer();
            tapGestureCancelButton.Tapped += OnCancelTapped;
            CancelButton.GestureRecognizers.Add(tapGestureCancelButton);

            tapGestureOkButton = new TapGestureRecognizer();
            tapGestureOkButton.Tapped += OnOkTapped;
            OkButton.GestureRecognizers.Add(tapGestureOkButton);
        }

        public string NotificationHeader
        {
            get { return (string)GetValue(NotificationHeaderProperty); }
            set { SetValue(NotificationHeaderProperty, value); }
        }

        public string NotificationImage
        {
            get { return (string)GetValue(NotificationImageProperty); }
            set { SetValue(NotificationImageProperty, value); }
        }

        public string NotificationText
        {
            get { return (string)GetValue(NotificationTextProperty); }
            set { SetValue(NotificationTextProperty, value); }
        }

        void OnOkTapped(object sender, EventArgs e)
        {
            // This requires MainPage to be a NavigationPage with a SharingPage on top; otherwise
            // an `as` cast yields null and a later line throws.
            SharingPage sharingPage = (Xamarin.Forms.Application.Current.MainPage as NavigationPage).CurrentPage as SharingPage;
            var hybridWebView = sharingPage.webVw;
            MainPageViewModel vm = sharingPage.BindingContext as MainPageViewModel;
            // The token is stored before the deep link is sent, so it is set by the time the web
            // view acts on the call.
            App.AuthToken = vm.GetUserAuthToken();
            // The outer string.Format gets no arguments, so a '{' or '}' in the inner result
            // throws a FormatException. Device info is Base64 encoded and escaped into the appurl
            // parameter, and type and escaped return address are read from App.NotificationData.
            string PushDeepLink = string.Format(string.Format("{0}/{1}{2}{3}{4}{5}", Constants.LandingPageUrl, Constants.PushNotificationRedirect, "?appurl=", Utility.GetAppUrlValue(), "&" + Constants.PnType + "=" + App.NotificationData.Type, "&" + Constants.ReturnUrl + "=" + System.Net.WebUtility.UrlEncode(App.NotificationData.ReturnUrl)));
            // The method name and the link are joined with a comma into one argument string.
            hybridWebView.CallNativeMethod(string.Format("{0},{1}", Constants.PushNotification, PushDeepLink));
            // Moving up by the full screen height over 250 ms hides the view; the animation is not
            // awaited, so the handler returns at once.
            this.TranslateTo(0, -App.ScreenHeight, 250, null);
        }

        void OnCancelTapped(object sender, EventArgs e)
        {
            this.TranslateTo(0, -App.ScreenHeight, 250, null);
        }

        void OnTapped(object sender, EventArgs e)
        {
            // X becomes -ScreenWidth while the current Y is kept, so the popup leaves by the left
            // edge instead.
            this.TranslateTo(-App.ScreenWidth, this.TranslationY, 250, null);
        }
    }
}
