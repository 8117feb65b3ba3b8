/*
 * Hosts the app's hybrid web view inside a page with a native top bar, a slide-in menu and a promo
 * icon, and acts on JSON messages the web content posts back. The constructor wires the taps,
 * builds the hidden menu on the main thread, asks for location access, and registers one handler
 * that routes each message to native work: calendar events, sign-in state, menu refresh, external
 * links, payment apps, analytics events and Facebook login. MessagingCenter subscriptions from
 * elsewhere in the app toggle the loading, launching and offline flags on the view model. Most
 * native actions end by calling back into the web view through callNativeMethod, which prefixes
 * the landing-page URL. The menu content comes from SetDataInMenu, which is guarded by isBusy and
 * falls back to the local database when offline or when the service returns nothing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PelteTo.Utilities;
using PelteTo.Models;
using PelteTo.CustomControls;
using Newtonsoft.Json;
using Xamarin.Forms;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
using Xamarin.Forms.Xaml;
using PelteTo.ViewModels;
using Android.Content;
using Device = Xamarin.Forms.Device;
using Application = Xamarin.Forms.Application;
using Android.App;
using Xamarin.Facebook.Login;
using Xamarin.Facebook;
using Xamarin.Facebook.Applinks;
using Newtonsoft.Json.Linq;
using Android.Provider;
using Plugin.Calendars;
using Plugin.Calendars.Abstractions;
using Uri = System.Uri;
using Console = System.Console;
using Android.Locations;

namespace PelteTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SharingPage : ContentPage
    {
        /// <summary>
        /// View model shared by the bindings, the menu loader and the sign-in state updates; it
        /// supplies menu data, user details and the loading flags.
        /// </summary>
        MainPageViewModel vm;
        TapGestureRecognizer tapGesture;
        TapGestureRecognizer tapGestureForLogo;
        /// <summary>
        /// Slide-in menu overlay placed over both rows of RootGrid; it is hidden and parked one
        /// screen width to the left until it is shown, and it is replaced whenever the unread
        /// notification count changes.
        /// </summary>
        MenuPage menuGrid;
        /// <summary>
        /// Public alias of the XAML hybridWebView, set in the constructor, so both names refer to
        /// the same control.
        /// </summary>
        public HybridWebView webVw;
        /// <summary>
        /// Re-entry guard for SetDataInMenu, so overlapping menu loads do not run twice at once.
        /// </summary>
        bool isBusy = false;
        /// <summary>
        /// Starts from the device network check and is then flipped by the "ShowOffLineScreen"
        /// message; it selects whether SetDataInMenu reads the service or the local database.
        /// </summary>
        bool isOnline = true;
        /// <summary>
        /// Menu categories; null until a load succeeds, and several handlers test for null to
        /// decide whether a load is still needed.
        /// </summary>
        List<CategoryItem> categories;
        TapGestureRecognizer promoIconTapGesture;
        bool isAndroidVersionBelowM;

        public SharingPage()
        {
            // The XAML controls must exist before any of the following lines touch MenuIcon,
            // LogoImg, Promo, NavigationBar or hybridWebView.
            InitializeComponent();
            vm = new MainPageViewModel();
            BindingContext = vm;
            webVw = hybridWebView;
            NavigationPage.SetHasNavigationBar(this, false);
            tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += OnTapped;
            MenuIcon.GestureRecognizers.Add(tapGesture);
            MenuIcon.HeightRequest = NavigationBar.Height;
            tapGestureForLogo = new TapGestureRecognizer();
            tapGestureForLogo.Tapped += OnLogoTapped;
            LogoImg.GestureRecognizers.Add(tapGestureForLogo);

            promoIconTapGesture = new TapGestureRecognizer();
            promoIconTapGesture.Tapped += PromoIconTapped;
            Promo.GestureRecognizers.Add(promoIconTapGesture);

            // The menu is built after the constructor returns, on the main thread, so menuGrid is
            // still null while the constructor runs; only after it is added does the location
            // permission check start.
            Device.BeginInvokeOnMainThread(async () =>
            {
                menuGrid = new MenuPage();
                RootGrid.Children.Add(menuGrid);
                Grid.SetRow(menuGrid, 0);
                Grid.SetRowSpan(menuGrid, 2);
                menuGrid.IsVisible = false;
                // Starting at minus the screen width keeps the menu fully off screen;
                // ShowNavigationDrawer and OnTapped slide it to 0 over 250 ms.
                menuGrid.TranslationX = -App.ScreenWidth;
                await CheckPermissions(Permission.Location);
            });
            // Takes a single reading at construction; later changes arrive only through the
            // "ShowOffLineScreen" message.
            isOnline = DependencyService.Get<IDeviceState>().isNetworkReachable();
            if (Device.RuntimePlatform == Device.Android)
            {
                isAndroidVersionBelowM = DependencyService.Get<IDeviceVersion>().isVersionBelowAndroidM();
            }
            // Lets the "ShowWebView" subscriber act once; that handler clears the flag on its
            // first run.
            App.IsAppLoaded = true;
            // Every message is parsed as JSON before dispatch, and the branch is chosen by a
            // substring test on the raw text, not on a key. The first match in this chain wins, so
            // order matters: a payload containing both "OrderId" and "Purchase" only reaches the
            // order branch. Most branches read their payload from the "value" property.
            hybridWebView.RegisterAction(async data =>
            {
                JObject jsonData = JObject.Parse(data);
                if (data.Contains("addEventToPrimaryCalendar"))
                {
                    // The event arrives as a JSON string nested inside "value", so it is parsed a
                    // second time.
                    JProperty eventData = jsonData.Property("value");

                    JObject jsonEventData = null;
                    if (eventData != null)
                    {
                        string val = eventData.Value.ToString();
                        jsonEventData = JObject.Parse(val);
                    }

                    string Title = null;
                    string Description = null;
                    string Address = null;
                    // With no event object, the event keeps null texts and starts and ends at the
                    // current time.
                    DateTime startDate = DateTime.Now;
                    DateTime endDate = DateTime.Now;

                    if (jsonEventData != null)
                    {
                        JProperty title = jsonEventData.Property("title");
                        Title = title.Value.ToString();

                        JProperty description = jsonEventData.Property("description");
                        Description = description.Value.ToString();

                        JProperty address = jsonEventData.Property("address");
                        Address = address.Value.ToString();

                        JProperty startDatestr = jsonEventData.Property("startDate");
                        String currentStartDate = startDatestr.Value.ToString();
                        // The parsed clock time is relabelled as UTC without shifting and then
                        // converted to local time. For a string with no zone, 10:00 on a device at
                        // UTC+8 becomes 18:00.
                        startDate = DateTime.SpecifyKind(DateTime.Parse(currentStartDate), DateTimeKind.Utc).ToLocalTime();

                        JProperty endDatestr = jsonEventData.Property("endDate");
                        String currentEndDate = endDatestr.Value.ToString();
                        endDate = DateTime.SpecifyKind(DateTime.Parse(currentEndDate), DateTimeKind.Utc).ToLocalTime();
                    }

                    CalendarEvent calendarEvent = new CalendarEvent
                    {
                        Name = Title,
                        Description = Description,
                        Location = Address,
                        Start = startDate,
                        End = endDate,
                        Reminders = new List<CalendarEventReminder> { new CalendarEventReminder() }
                    };

                    // If the device reports no calendars, the method ends silently with no alert
                    // and no event.
                    var calendars = await CrossCalendars.Current.GetCalendarsAsync();
                    Calendar selectedCalendar = null;
                    if (calendars != null && calendars.Count > 0)
                    {
                        // Picks the first calendar in the returned order that allows editing;
                        // read-only calendars are skipped.
                        foreach (Calendar calendaritem in calendars)
                        {
                            if (calendaritem.CanEditEvents)
                            {
                                selectedCalendar = calendaritem;
                                break;
                            }
                        }
                        if (selectedCalendar == null)
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                // Alerts must run on the main thread because this handler may run
                                // on a background thread after the await.
                                await DisplayAlert("Failed", "Editable Calendar not found in the device", "OK");
                            });
                            return;
                        }

                        await CrossCalendars.Current.AddOrUpdateEventAsync(selectedCalendar, calendarEvent);
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await DisplayAlert("Event Added", "Event has been added to device calendar", "OK");
                        });
                    }
                }
                else if (data.Contains("AuthSignature"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // The token is read and saved on the main thread, together with any update
                        // to App.LoggedInUser.
                        JProperty authSign = jsonData.Property("value");
                        string authSignature = authSign.Value.ToString();
                        SaveToken(authSignature);
                    });
                }
                else if (data.Contains("signInName"))
                {
                    JProperty signInName = jsonData.Property("value");
                    var userName = signInName.Value.ToString();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // UpdateText treats a special anonymous value differently from a real
                        // name.
                        UpdateText(userName);
                    });

                }
                else if (data.Contains("isHamburgerSliderClick"))
                {
                    JProperty hamburgerClick = jsonData.Property("value");
                    var isHamburgerClicked = hamburgerClick.Value.ToString();

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Only the exact lowercase text "true" opens the drawer; any other value
                        // is ignored.
                        ShowNavigationDrawer(isHamburgerClicked);
                    });
                }
                else if (data.Contains("unreadNotificationCount"))
                {
                    JProperty notificationVal = jsonData.Property("value");
                    // The count is stored globally first, so the new MenuPage built below can read
                    // it when it is constructed.
                    App.Notificationcount = notificationVal.Value.ToString();
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // The old menu is removed and a new one is built in its place, hidden and
                        // off screen as in the constructor, and then filled again by
                        // SetDataInMenu.
                        RootGrid.Children.Remove(menuGrid);
                        menuGrid = new MenuPage();
                        RootGrid.Children.Add(menuGrid);
                        Grid.SetRow(menuGrid, 0);
                        Grid.SetRowSpan(menuGrid, 2);
                        menuGrid.IsVisible = false;
                        menuGrid.TranslationX = -App.ScreenWidth;
                        await SetDataInMenu();
                    });
                }
                else if (data.Contains("MailToLinkClick"))
                {
                    JProperty mailUrl = jsonData.Property("value");
                    string url = mailUrl.Value.ToString();
                    string email = string.Empty;
                    if (url != null && url.ToLower().Contains(":"))
                    {
                        email = url.Split(':')[1];
                    }
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Device.OpenUri(new Uri("mailto:" + email));
                    });
                }
                else if (data.Contains("OpenNewTab"))
                {
                    try
                    {
                        JProperty tabUrl = jsonData.Property("value");
                        var address = tabUrl.Value.ToString();
                        // A malformed address throws here and is logged. Only http and https
                        // addresses are opened, and any other scheme is dropped without notice.
                        var tabUri = new Uri(address);

                        if (IsWebLink(tabUri))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Device.OpenUri(tabUri);
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        Utility.LogErrorDetails(ex);
                    }
                }
                else if (data.Contains("txnrefId"))
                {
                    try
                    {
                        JProperty txnrefId = jsonData.Property("value");
                        if (txnrefId != null)
                        {
                            // Builds the payment-app deep link with the transaction reference
                            // appended to the query; OpenInApp chooses its branch from the "dbs"
                            // substring.
                            string url = "dbspaylah://com.dbs.paylah/?txnrefId=" + (txnrefId.Value.ToString());
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                OpenInApp(url);
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        Utility.LogErrorDetails(ex);
                    }
                }
                else if (data.Contains("ExpressCheckoutPaylah"))
                {
                    try
                    {
                        JProperty ECKflag = jsonData.Property("value");
                        if (ECKflag != null)
                        {
                            string url;
                            // Only a true flag opens the payment app; false does nothing.
                            if (Convert.ToBoolean(ECKflag.Value))
                            {
                                url = "dbspaylah://com.dbs.paylah/";
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    OpenInApp(url);
                                });
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Utility.LogErrorDetails(ex);
                    }
                }
                else if (data.Contains("QRData"))
                {
                    JProperty pageObj = jsonData.Property("value");
                    if (pageObj != null)
                    {
                        var qrdata = pageObj.Value.ToString();
                        // The QR payload is appended as given, and OpenInApp routes the link by
                        // its "netspay" substring.
                        string url = "netspay://payment/?source=com.nets.netspay&urlscheme=tormenex-sg&qrdata=" + qrdata;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            OpenInApp(url);
                        });
                    }
                }
                else if (data.Contains("Openpdf"))
                {
                    JProperty pageObj = jsonData.Property("value");
                    if (pageObj != null)
                    {
                        var pagestr = pageObj.Value.ToString();
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Only absolute http or https addresses are handed to the system;
                            // anything else is ignored.
                            if (Uri.TryCreate(pagestr, UriKind.Absolute, out Uri pageUri) && IsWebLink(pageUri))
                            {
                                Device.OpenUri(pageUri);
                            }
                        });
                    }
                }
                else if (data.Contains("isPhoneNoClick"))
                {
                    try
                    {
                        JProperty phone = jsonData.Property("value");
                        // The raw number is normalised by Utility.GetCorrectPhoneNumber before the
                        // tel: URI is built.
                        var phoneNumber = Utility.GetCorrectPhoneNumber(phone.Value.ToString());

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Device.OpenUri(new Uri("tel:" + phoneNumber));
                        });
                    }
                    catch (Exception ex)
                    {
                        Utility.LogErrorDetails(ex);
                    }
                }
                else if (data.Contains("OrderId"))
                {
                    try
                    {
                        JProperty orderID = jsonData.Property("value");
                        // Records the order id as the "TrackOrderPlaced" analytics event.
                        Utility.LogEvent("TrackOrderPlaced", orderID.Value.ToString());
                    }
                    catch (Exception ex)
                    {
                        Utility.LogErrorDetails(ex);
                    }
                }
                else if (data.Contains("Purchase"))
                {
                    try
                    {
                        // As with the calendar branch, the purchase details are a JSON string
                        // inside "value" and need a second parse.
                        JProperty purchaseData = jsonData.Property("value");

                        JObject jsonPurchaseData = null;
                        if (purchaseData != null)
                        {
                            string val = purchaseData.Value.ToString();
                            jsonPurchaseData = JObject.Parse(val);
                        }

                        string currency = "";
                        Double purchaseAmount = 0.0;
                        string content_ids = "";
                        string content_name = "";
                        string content_type = "";
                        string numItems = "";
                        string paymentInfoAvailable = "";

                        if (jsonPurchaseData != null)
                        {
                            // Each field is read by name. A missing property makes .Value throw,
                            // which is caught below, so neither the purchase event nor the
                            // rating-dialog message is sent.
                            purchaseAmount = Convert.ToDouble(jsonPurchaseData.Property("purchaseAmount").Value.ToString());
                            currency = jsonPurchaseData.Property("currency").Value.ToString();
                            content_ids = jsonPurchaseData.Property("content_ids").Value.ToString();
                            content_name = jsonPurchaseData.Property("content_name").Value.ToString();
                            content_type = jsonPurchaseData.Property("content_type").Value.ToString();
                            numItems = jsonPurchaseData.Property("numItems").Value.ToString();
                            paymentInfoAvailable = jsonPurchaseData.Property("paymentInfoAvailable").Value.ToString();
                            Utility.LogPurchaseEvent(purchaseAmount, currency, content_ids, content_name, content_type, numItems, paymentInfoAvailable);
                        }
                        // show rating dialog
                        MessagingCenter.Send<string>("MainActivity", "ShowRatingDialog");
                    }
                    catch (Exception ex)
                    {
                        Utility.LogErrorDetails(ex);
                    }
                }
                else if (data.Contains("Complete_Registration"))
                {
                    try
                    {
                        JProperty registration = jsonData.Property("value");
                        if (registration != null)
                        {
                            string customerType = registration.Value.ToString();
                            // The value is taken as the customer type and passed straight to the
                            // registration event.
                            Utility.LogCompleteRegistrationEvent(customerType);
                        }
                    }
                    catch (Exception ex)
                    {
                        Utility.LogErrorDetails(ex);
                    }
                }
                else if (data.Contains("add_to_cart"))
                {
                    try
                    {
                        JProperty atc_data = jsonData.Property("value");

                        JObject json_atc_data = null;
                        if (atc_data != null)
                        {
                            string val = atc_data.Value.ToString();
                            json_atc_data = JObject.Parse(val);
                        }

                        string content_data = null;
                        string content_id = null;
                        string content_type = null;
                        string currency = null;
                        Double price = 0;

                        if (json_atc_data != null)
                        {
                            content_data = json_atc_data.Property("contentData").Value.ToString();
                            content_id = json_atc_data.Property("contentId").Value.ToString();
                            content_type = json_atc_data.Property("contentType").Value.ToString();
                            currency = json_atc_data.Property("currency").Value.ToString();
                            price = Convert.ToDouble(json_atc_data.Property("Price").Value.ToString());
                            Utility.LogAddToCartEvent(content_data, content_id, content_type, currency, price);
                        }
                    }
                    catch (Exception ex)
                    {
                        Utility.LogErrorDetails(ex);
                    }
                }
                else if (data.Contains("view_content"))
                {
                    try
                    {
                        JProperty vc_data = jsonData.Property("value");

                        JObject json_vc_data = null;
                        if (vc_data != null)
                        {
                            string val = vc_data.Value.ToString();
                            json_vc_data = JObject.Parse(val);
                        }

                        string content_data = null;
                        string content_id = null;
                        string content_type = null;
                        string currency = null;
                        Double price = 0;

                        if (json_vc_data != null)
                        {
                            content_data = json_vc_data.Property("contentData").Value.ToString();
                            content_id = json_vc_data.Property("contentId").Value.ToString();
                            content_type = json_vc_data.Property("contentType").Value.ToString();
                            currency = json_vc_data.Property("currency").Value.ToString();
                            // Reads the same fields as add_to_cart, including the capitalised
                            // "Price", but logs a view-content event.
                            price = Convert.ToDouble(json_vc_data.Property("Price").Value.ToString());
                            Utility.LogViewContentEvent(content_data, content_id, content_type, currency, price);
                        }
                    }
                    catch (Exception ex)
                    {
                        Utility.LogErrorDetails(ex);
                    }
                }
                else if (data.Contains("Initiate_Checkout"))
                {
                    try
                    {
                        JProperty checkout_data = jsonData.Property("value");

                        JObject json_checkout_data = null;
                        if (checkout_data != null)
                        {
                            string val = checkout_data.Value.ToString();
                            json_checkout_data = JObject.Parse(val);
                        }

                        string content_data = null;
                        string content_id = null;
                        string content_type = null;
                        int numItems = 0;
                        string paymentInfoAvailable = "";
                        string currency = null;

                        Double totalPrice = 0;

                        if (json_checkout_data != null)
                        {
                            content_data = json_checkout_data.Property("contentData").Value.ToString();
                            content_id = json_checkout_data.Property("contentId").Value.ToString();
                            content_type = json_checkout_data.Property("contentType").Value.ToString();
                            // numItems must be integer text; for example "2.5" makes
                            // Convert.ToInt32 throw, and the whole event is skipped and logged.
                            numItems = Convert.ToInt32(json_checkout_data.Property("numItems").Value.ToString());
                            paymentInfoAvailable = json_checkout_data.Property("paymentInfoAvailable").Value.ToString();
                            currency = json_checkout_data.Property("currency").Value.ToString();
                            totalPrice = Convert.ToDouble(json_checkout_data.Property("totalPrice").Value.ToString());
                            Utility.LogInitiateCheckoutEvent(content_data, content_id, content_type, numItems, paymentInfoAvailable, currency, totalPrice);
                        }
                    }
                    catch (Exception ex)
                    {
                        Utility.LogErrorDetails(ex);
                    }
                }
                else if (data.Contains("signInWithFB"))
                {
                    try
                    {
                        JProperty returnUrl = jsonData.Property("value");
                        if (returnUrl != null)
                        {
                            Console.WriteLine("-----------SigninWith FB Tag---------------");
                            var value = returnUrl.Value.ToString();
                            // The value is kept as the return URL that travels with the Facebook
                            // profile back to the web app.
                            SignWithFb(value);
                        }
                    }
                    catch (Exception ex)
                    {
                        Utility.LogErrorDetails(ex);
                    }
                }
            });
            // Registered after the web-view action so the page listens for app-wide messages from
            // the end of construction.
            SubscribeForAction();
            // The stored token is loaded into the app-wide state when the page is created.
            App.AuthToken = vm.GetUserAuthToken();
        }

        /// <summary>
        /// True only for absolute URIs whose scheme is http or https; mailto, tel and custom app
        /// schemes return false.
        /// </summary>
        private static bool IsWebLink(Uri uri)
        {
            return uri.IsAbsoluteUri
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Starts a Facebook login and, when profile details arrive on the "FBLoginDetails"
        /// message, attaches the web return URL, stores the profile as JSON in Constants.FBProfile
        /// and tells the web app to continue. Logging out first forces a fresh login. Unsubscribing
        /// before subscribing keeps only one handler, so repeated sign-in taps do not stack
        /// callbacks that carry older return URLs.
        /// </summary>
        public void SignWithFb(string valueUrl)
        {
            try
            {
                LoginManager.Instance.LogOut();
                List<string> requestNeededPermission = new List<String>();
                requestNeededPermission.Add(Constants.EMAIL);
                requestNeededPermission.Add(Constants.PUBLIC_PROFILE);
                // Requests only the email and public-profile read permissions and needs the
                // current Android activity from App.AndroidContext.
                LoginManager.Instance.LogInWithReadPermissions((Activity)App.AndroidContext, requestNeededPermission);
                MessagingCenter.Unsubscribe<UserProfile>(this, "FBLoginDetails");
                MessagingCenter.Subscribe<UserProfile>(this, "FBLoginDetails", (UserProfile userData) =>
                {
                    if (userData != null)
                    {
                        userData.ReturnUrl = valueUrl;
                        var json = JsonConvert.SerializeObject(userData);
                        Constants.FBProfile = json;
                        // The web app reads the profile itself after the "AfterFBSignInFromApp"
                        // call, so the call is made only once the JSON is stored.
                        if (!string.IsNullOrEmpty(Constants.FBProfile))
                        {
                            // Call the web app
                            this.hybridWebView.CallNativeMethod("AfterFBSignInFromApp");
                        }
                    }
                }, null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns true only when the permission is usable, after offering to turn on device GPS;
        /// every refusal path shows an alert and returns false. A Denied status on iOS or Android
        /// does not request again but offers to open the app settings. On other platforms, or for
        /// any status other than Granted, the permission is requested. The GPS provider check at
        /// the end runs whatever permission was passed.
        /// </summary>
        public async Task<bool> CheckPermissions(Permission permission)
        {
            PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);
            bool result = false;
            if (status == PermissionStatus.Denied)
            {
                if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
                {
                    var title = string.Format("{0} Permission", permission);
                    var question = string.Format("To use this plugin the {0} permission is required. Please go into Settings and turn on {1} for the app.", permission, permission);
                    var positive = "Settings";
                    var negative = "Maybe Later";
                    // If there is no main page to show the alert, the method gives up with false.
                    var task = Application.Current?.MainPage?.DisplayAlert(title, question, positive, negative);
                    if (task == null)
                        return false;

                    var answer = await task;
                    if (answer)
                        CrossPermissions.Current.OpenAppSettings();
                    return false;
                }
                // Reached only on other platforms, where a denied permission still goes on to a
                // request.
                result = true;
            }

            if (result || status != PermissionStatus.Granted)
            {
                var permissionStatus = await CrossPermissions.Current.RequestPermissionsAsync(new[] { permission });
                // A result that lacks the permission key counts as success and falls through to
                // the GPS check.
                if (permissionStatus.ContainsKey(permission) && permissionStatus[permission] != PermissionStatus.Granted)
                {
                    var title = string.Format("{0} Permission", permission);
                    var question = string.Format("To use the plugin the {0} permission is required.", permission);
                    var positive = "Settings";
                    var negative = "Maybe Later";
                    var task = Application.Current?.MainPage?.DisplayAlert(title, question, positive, negative);
                    if (task == null)
                        return false;

                    var answer = await task;
                    if (answer)
                        CrossPermissions.Current.OpenAppSettings();
                    return false;
                }
            }

            LocationManager locationManager = (LocationManager)Forms.Context.GetSystemService(Context.LocationService);
            // Checks only the GPS provider; if it is off, the user can be sent to the system
            // location settings, and the method still returns true whichever answer they give.
            if (!locationManager.IsProviderEnabled(LocationManager.GpsProvider))
            {
                var answer = await DisplayAlert("Location", "Allow TORMENEX Singapore to access your location?", "Allow", "Deny");
                if (answer)
                {
                    Forms.Context.StartActivity(new Android.Content.Intent(Android.Provider.Settings.ActionLocationSourceSettings));
                }
            }

            return true;
        }

        /// <summary>
        /// Opens a payment-app link when the matching app is installed, according to the flags in
        /// App; otherwise it alerts and returns the web view to the payment page. Matching ignores
        /// case. Links containing "oauth", and "netspay" links containing "share", fall to the next
        /// test or are ignored, and URLs matching neither branch do nothing.
        /// </summary>
        public void OpenInApp(string url)
        {
            if (url.ToLower().Contains("netspay") && !url.ToLower().Contains("share") && !url.ToLower().Contains("oauth"))
            {
                if (App.IsPaymentGatewayAppAvailable)
                {
                    Device.OpenUri(new Uri(url));
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await DisplayAlert("App Installation Needed", "Please install NetsPay App to continue payment or choose another mode of payment! ", "OK");
                        // After the alert, the web view goes to the landing URL with the payment
                        // page path appended.
                        callNativeMethod(Constants.PaymentPageUrl);
                    });
                }

            }
            else if (url.ToLower().Contains("dbs") && !url.ToLower().Contains("oauth"))
            {
                if (App.IsDBSPaymentGatewayAppAvailable)
                {
                    Device.OpenUri(new Uri(url));
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await DisplayAlert("App Installation Needed", "Please install DBS PayLah! App to continue payment or choose another mode of payment! ", "OK");
                        callNativeMethod(Constants.PaymentPageUrl);
                    });
                }
            }
        }

        /// <summary>
        /// Refreshes the menu data from the service before showing it. A null result keeps the
        /// categories from earlier, so the drawer still opens if any were loaded before.
        /// </summary>
        private async void ShowNavigationDrawer(string isHamburgerClicked)
        {
            if (isHamburgerClicked.Equals("true"))
            {
                string result = await vm.GetDataFromService();
                if (result != null)
                {
                    categories = vm.GetMenu(result);
                }
                if (categories != null)
                {
                    menuGrid.IsVisible = true;
                    await menuGrid.TranslateTo(0, menuGrid.TranslationY, 250);
                }
            }
        }

        /// <summary>
        /// Sends the web view to the landing URL plus the login path.
        /// </summary>
        void GoToSignIn()
        {
            callNativeMethod(Constants.LoginUrl);
        }

        void OnLogoTapped(object sender, EventArgs e)
        {
            NavigateToLandingPage();         
        }

        /// <summary>
        /// An empty path makes callNativeMethod load the bare landing URL.
        /// </summary>
        public void NavigateToLandingPage()
        {
            callNativeMethod("");
        }

        /// <summary>
        /// Fills the menu from the service when online, falling back to the local database when the
        /// service returns null; offline it reads the database and restores the saved user name.
        /// The loading flags are cleared before the busy check, so even a skipped call hides the
        /// spinners.
        /// </summary>
        async Task SetDataInMenu()
        {
            vm.IsLaunching = false;
            vm.IsLoading = false;
            if (isBusy)
                return;
            isBusy = true;
            if (!isOnline)
            {
                // Offline, the saved user is reloaded too, so the menu header can show the name
                // without the web app.
                categories = vm.GetMenuFromDb();
                App.LoggedInUser = vm.GetUserDetails();
                if (App.LoggedInUser != null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        UpdateText(App.LoggedInUser.Name);
                    });
                }

            }
            else
            {
                string result = await vm.GetDataFromService();
                if (result != null)
                {
                    categories = vm.GetMenu(result);
                }
                else
                {
                    categories = vm.GetMenuFromDb();
                }
            }

            if (categories != null)
            {
                // CreateMenu runs only when some source produced categories; otherwise the menu
                // keeps what it had.
                menuGrid.CreateMenu(categories);
            }
            isBusy = false;
        }

        void SubscribeForAction()
        {
            // "Y" shows progress: the first load sets the launch screen, or the offline screen if
            // the device started offline, and later loads set the loading flag. "N" clears all
            // three flags.
            MessagingCenter.Subscribe<String>(this, "ShowProgressBar", (flag) =>
            {
                if (flag.ToString() == "Y")
                {
                    if (App.IsFirstTimeLoad)
                    {
                        App.IsFirstTimeLoad = false;
                        if (isOnline)
                        {
                            vm.IsLaunching = true;
                        }
                        else
                        {
                            vm.IsLaunching = false;
                            vm.IsLoading = false;
                            vm.IsOffline = true;
                        }
                    }
                    else
                        vm.IsLoading = true;
                }
                else if (flag.ToString() == "N")
                {
                    vm.IsLaunching = false;
                    vm.IsLoading = false;
                    vm.IsOffline = false;
                }
            });

            // Switches between offline and online mode. Both directions load the menu if it has
            // never been loaded, and going online reloads the web view. Re-adding the tap gesture
            // only when absent keeps a single recognizer on the menu icon.
            MessagingCenter.Subscribe<String>(this, "ShowOffLineScreen", (flag) =>
            {
                vm.IsLaunching = false;
                if (flag.ToString() == "Y")
                {
                    isOnline = false;
                    vm.IsLoading = false;
                    vm.IsOffline = true;
                    if (categories == null)
                    {
                        CallSetDataInMenu();
                    }
                    if (!MenuIcon.GestureRecognizers.Contains(tapGesture))
                        MenuIcon.GestureRecognizers.Add(tapGesture);
                }
                else if (flag.ToString() == "N")
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        isOnline = true;
                        vm.IsOffline = false;
                        vm.IsLoading = true;
                        if (categories == null)
                        {
                            CallSetDataInMenu();
                        }
                        hybridWebView.CallNativeMethod("Reload");
                    });
                }
            });

            MessagingCenter.Subscribe<String>(this, "ShowWebView", (message) =>
            {
                // Runs only once after construction; App.IsAppLoaded is set in the constructor and
                // cleared here.
                if (!App.IsAppLoaded) return;

                App.IsAppLoaded = false;
                if (App.IsNotificationClick && !String.IsNullOrEmpty(App.NotificationNavigateUrl))
                {
                    // A pending notification is sent as "PushNotification,url" with the two parts
                    // joined by a comma, and then cleared so it is not replayed.
                    webVw.CallNativeMethod(string.Format("{0},{1}", Constants.PushNotification, App.NotificationNavigateUrl));
                    App.IsNotificationClick = false;
                    App.NotificationNavigateUrl = null;
                }
            });

            MessagingCenter.Subscribe<String>(this, "OpenDynamicLinkRedirectUrl", async (message) =>
            {
                if (!String.IsNullOrEmpty(message))
                {
                    // Stores the redirect URL on the control and passes it to CallNativeMethod.
                    hybridWebView.Uri = message;
                    hybridWebView.CallNativeMethod(hybridWebView.Uri);
                }
            });
        }

        /// <summary>
        /// Fire-and-forget wrapper for SetDataInMenu used from message handlers; exceptions are
        /// logged instead of escaping an async void.
        /// </summary>
        public async void CallSetDataInMenu()
        {
            try
            {
                await SetDataInMenu();
            }
            catch (Exception ex)
            {
                Utility.LogErrorDetails(ex);
            }
        }
        void PromoIconTapped(object sender, EventArgs e)
        {
            // Opens the coupon path under the landing URL.
            callNativeMethod(Constants.CouponUrl);
        }

        /// <summary>
        /// Updates sign-in state from a name posted by the web app. The anonymous sentinel value
        /// means "check the saved user", so IsAuth follows whether one is stored. Any other name
        /// reloads the menu, then marks the user signed in under that name without other details.
        /// In both cases bindings are told that SignInText and IsAuth changed, and the menu's view
        /// model refreshes its text.
        /// </summary>
        public async void UpdateText(string name)
        {
            // Captured but not read later in this method.
            var previousStatus = App.IsAuth;
            if (name == Constants.AnonymousUserCheck)
            {
                App.LoggedInUser = vm.GetUserDetails();// check for logged in user
                if (App.LoggedInUser == null)
                {
                    App.IsAuth = false;
                }
                else
                {
                    App.IsAuth = true;
                }
                vm.IsLaunching = false;
                vm.IsLoading = false;
            }
            else
            {
                // The menu reload is awaited before auth is set, so the new state appears only
                // after the menu load finishes or is skipped by the busy guard.
                await SetDataInMenu();
                App.IsAuth = true;
                App.LoggedInUser = new UserData { Name = name};
            }
            MenuViewModel menuVM = menuGrid.BindingContext as MenuViewModel;
            vm.OnPropertyChanged("SignInText");
            vm.OnPropertyChanged("IsAuth");
            menuVM.UpdateText();
        }

        /// <summary>
        /// Attaches the token to the current user when there is one, then saves whatever
        /// App.LoggedInUser holds, which may be null.
        /// </summary>
        public void SaveToken(string token)
        {
            if (App.LoggedInUser != null)
            {
                App.LoggedInUser.AuthToken = token;
            }
            vm.SaveUserDetails(App.LoggedInUser);
        }

        /// <summary>
        /// Every page path is resolved against Constants.LandingPageUrl by joining the two strings;
        /// an empty path gives the landing page itself.
        /// </summary>
        void callNativeMethod(string url)
        {
            hybridWebView.CallNativeMethod(string.Format("{0}{1}", Constants.LandingPageUrl, url));
        }

        /// <summary>
        /// Clears the stored and in-memory user state and raises IsAuth so the bindings hide
        /// signed-in elements.
        /// </summary>
        public void ClearUserData()
        {
            vm.ClearUserDetails();
            App.AuthToken = string.Empty;
            App.IsAuth = false;
            App.LoggedInUser = null;
            vm.OnPropertyChanged("IsAuth");
        }

        void OnTapped(object sender, EventArgs e)
        {
            // The native menu opens from the icon only when categories are loaded, the user is
            // signed in and the page is in offline mode; otherwise the tap does nothing.
            if (categories != null && App.IsAuth && vm.IsOffline)
            {
                menuGrid.IsVisible = true;
                // Not awaited, so the slide runs while the handler returns.
                menuGrid.TranslateTo(0, menuGrid.TranslationY, 250);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            try
            {
                // Back navigation is handed to the web view, and returning true stops the system
                // from closing the page; only if the call throws does the default back handling
                // run.
                hybridWebView.CallNativeMethod("GoBack");
                return true;
            }
            catch (Exception ex)
            {
                Utility.LogErrorDetails(ex);
                return false;
            }
        }
    }
}
