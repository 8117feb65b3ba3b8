/*
 * Android helpers, all static. Device details are serialized to JSON, encoded into the appurl
 * query value and built into landing-page navigation URLs. Icon names are picked from CSS class
 * strings, and WebView cookies and cache are cleared. Events go to Firebase Analytics, errors to
 * Crashlytics and commerce events to the Facebook app events logger. The notification flag is kept
 * in the local database through App.DAUtil, so an unsubscribe is logged when the flag turns false.
 * Several helpers read shared App members, so App must be set up first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Webkit;
using Firebase.Analytics;
using Firebase.Crashlytics;
using PelteTo.DAL.Tables;
using PelteTo.Droid;
using PelteTo.Models;
using Java.Math;
using Java.Util;
using Newtonsoft.Json;
using Xamarin.Facebook.AppEvents;


namespace PelteTo.Utilities
{
    public class Utility
    {
        public static bool NeedUpdate()
        {
            return false;
        }

        /// <summary>
        /// Collects the Android ID, a fixed device type, the current time and App.AppVersion, and
        /// returns the Json.NET text as UTF-8 bytes. The time passes through
        /// ConvertToLocaleDateTime and then the parameterless ToString, which uses the current
        /// culture, so its text layout follows the device locale.
        /// </summary>
        public static byte[] getDeviceInfo()
        {
            DeviceData deviceData = new DeviceData();
            deviceData.DeviceId = Android.Provider.Settings.Secure.GetString(
                Android.App.Application.Context.ContentResolver, Settings.Secure.AndroidId);

            deviceData.DeviceType = "Android";
            deviceData.CurrentTimeStamp = ConvertToLocaleDateTime(DateTime.Now).ToString();

            deviceData.AppVersion = App.AppVersion;

            Console.WriteLine("===Device ID========" + deviceData.DeviceId);
            Console.WriteLine("===Device Type=====" + deviceData.DeviceType);

            string json = Newtonsoft.Json.JsonConvert.SerializeObject(deviceData);
            var finalJSON = System.Text.Encoding.UTF8.GetBytes(json);
            return finalJSON;
        }

        /// <summary>
        /// The device info as the appurl query value of a landing-page link: Base64, then escaped,
        /// since Base64 may hold '+', '/' and '='.
        /// </summary>
        public static string GetAppUrlValue()
        {
            return WebUtility.UrlEncode(Convert.ToBase64String(getDeviceInfo()));
        }

        /// <summary>
        /// Pairs the device's Android ID with the given Firebase registration token, using the same
        /// ID that getDeviceInfo reports.
        /// </summary>
        public static AuthTokenPostRequest GetAuthtokenPostRequest(string token)
        {
            AuthTokenPostRequest request = new AuthTokenPostRequest();

            var androidId = Android.Provider.Settings.Secure.GetString(
                Android.App.Application.Context.ContentResolver, 
                Settings.Secure.AndroidId);
            request.mobileDeviceId = androidId;
            request.firebaseRegistrationId = token;
            return request;
        }

        /// <summary>
        /// Checks only the last space-separated token and returns the first icons entry it
        /// contains, so array order settles overlaps. For example, usericon contains none of the
        /// five earlier names, so usericon is returned. A token such as menu-mobile-icon would
        /// return menu, because menu comes first. A null or empty string, or one ending in a space
        /// (empty last token), gives the empty string.
        /// </summary>
        public static string GetIconName(string cssName)
        {
            var iconCssName = string.Empty;
            var icons = new string[] { "menu", "papericon", "mobile", "rewardicon", "trackicon","usericon","mail","about_tormenex" , 
                                       "events" , "home", "nutrition",
                                       "whats_new", "gift", "open_kitchen", "order_tracker"  };
            if (!string.IsNullOrEmpty(cssName))
            {
                var css = cssName.Split(' ');
                if (css != null)
                {
                    foreach (var name in icons)
                    {
                        if (css[css.Length - 1].ToLower().Contains(name))
                        {
                            return name;
                        }
                    }
                }
            }
            return iconCssName;
        }

        /// <summary>
        /// Shared, mutable static menu entries, so a change to one is seen by every user of the
        /// field. The last CSS token is usericon, which GetIconName maps to that icon.
        /// </summary>
        public static CategoryItem SignOutItem = new CategoryItem
        {
            Caption = Constants.SignOutText,
            CssClass = "hamsignout visible-xs menu-mobile-icon usericon",
            Action = new Models.Action
            {
                ActionValue = new ActionValue
                {
                    ActionName = Constants.SignOutUrl
                }
            }
        };

        /// <summary>
        /// Same shape as SignOutItem, with the profile caption and the account URL as its action.
        /// </summary>
        public static CategoryItem UserProfileItem = new CategoryItem
        {
            Caption = Constants.UserProfileText,
            CssClass = "hamsignout visible-xs menu-mobile-icon usericon",
            Action = new Models.Action
            {
                ActionValue = new ActionValue
                {
                    ActionName = Constants.MyAccountUrl
                }
            }
        };

        /// <summary>
        /// Removes every WebView cookie, not only those for strUri, and then clears the WebView
        /// cache. RemoveAllCookies(null) is the API 21+ call and older versions use
        /// RemoveAllCookie. Cookies are removed only when the manager reports some, but the cache
        /// is cleared on every call.
        /// </summary>
        public static void DeleteAllAndroidCookies(string strUri, Context contextAndroid)
        {
            CookieContainer cookieContainer = new CookieContainer();

            CookieManager cookieManager = CookieManager.Instance;
            string stringCookie = cookieManager.GetCookie(strUri);

            if (cookieManager.HasCookies)
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                {
                    cookieManager.RemoveAllCookies(null);
                }
                else
                {
                    cookieManager.RemoveAllCookie();
                }
            }

            // An Android WebView must be created on the UI thread, so the cache clear is posted
            // there and may run after this method returns.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                new WebView(contextAndroid).ClearCache(true);
            });
        }

        /// <summary>
        /// A non-empty param is attached under the key Id. Any exception is recorded to Crashlytics
        /// rather than rethrown, so analytics errors stay out of the calling flow.
        /// </summary>
        public static void LogEvent(string eventName, string param = "")
        {
            try
            {
                var bundle = new Bundle();
                if(!string.IsNullOrEmpty(param))
                    bundle.PutString("Id", param);

                App.FirebaseAppAnalytics.LogEvent(eventName, bundle);
            }
            catch (Exception ex)
            {
                LogErrorDetails(ex);
            }
        }

        /// <summary>
        /// The old flag is read before the new one is saved, so the comparison sees the previous
        /// value. The event is logged when isAllowed is false and the stored flag was true, or when
        /// no flag could be found. Example: stored true and isAllowed false logs once; a repeat
        /// call with false finds false stored and logs nothing. isAllowed true never logs.
        /// </summary>
        public static void LogUserUnsubscribed(bool isAllowed)
        {
            var lstPermission = GetFlagFromDb();

            App.DAUtil.SaveNotificationPermission(new NotificationPermission
            {
                HasAllowedNotification = isAllowed
            });

            if (lstPermission != null && (lstPermission.Count > 0))
            {
                if ((isAllowed == false) && (lstPermission[0].HasAllowedNotification != isAllowed))
                {
                    Utility.LogEvent("Unsubscribed Notification", "");
                    return;
                }
            }
            else if (!isAllowed)
            {
                Utility.LogEvent("Unsubscribed Notification", "");
            }
        }

        /// <summary>
        /// Records a read failure and returns null, which LogUserUnsubscribed treats the same as an
        /// empty table.
        /// </summary>
        private static List<NotificationPermission> GetFlagFromDb()
        {
            try
            {
                return App.DAUtil.GetNotificationPermission();
            }
            catch (Exception ex)
            {
                LogErrorDetails(ex);
                return null;
            }
        }

        /// <summary>
        /// Crashlytics takes Java throwables, so the .NET exception is wrapped before it is
        /// recorded.
        /// </summary>
        public static void LogErrorDetails(Exception ex)
        {
            FirebaseCrashlytics.Instance.RecordException(Java.Lang.Throwable.FromException(ex));
        }

        /// <summary>
        /// Builds LandingPageUrl/PushNotificationRedirect?appurl=&lt;escaped Base64 device JSON&gt;
        /// followed by either the raw deep-link query or pnType, the escaped returnUrl and multicastId.
        /// </summary>
        public static string CreateNavigationUrl(string pnType = "", string returnUrl = "",
            string multicastId = "", string deepLinkParam = "")
        {
            string navigationUrl = string.Empty;

            // A non-blank deepLinkParam is appended verbatim and replaces all three notification
            // parameters, so it must already be an escaped query fragment such as
            // key=value&key2=value2.
            if (!string.IsNullOrWhiteSpace(deepLinkParam))
            {
                navigationUrl = string.Format("{0}/{1}{2}{3}{4}",
                    Constants.LandingPageUrl,
                    Constants.PushNotificationRedirect,
                    "?appurl=",
                    GetAppUrlValue(),
                    "&" + deepLinkParam);
            }
            else
            {
                // All three keys are written even when their values are empty. Only returnUrl is
                // escaped, so pnType and multicastId go into the URL as given.
                navigationUrl = string.Format("{0}/{1}{2}{3}{4}{5}{6}",
                Constants.LandingPageUrl,
                Constants.PushNotificationRedirect,
                "?appurl=",
                GetAppUrlValue(),
                "&" + Constants.PnType + "=" + pnType,
                "&" + Constants.ReturnUrl + "=" + WebUtility.UrlEncode(returnUrl),
                "&" + Constants.MulticastId + "=" + multicastId);
            }
            return navigationUrl;
        }

        /// <summary>
        /// Round-trips the date through invariant-culture text, which drops the fractions of a
        /// second; on failure the original date is returned.
        /// </summary>
        public static DateTime ConvertToLocaleDateTime(DateTime date)
        {
            try
            {
                return DateTime.Parse(date.ToString(System.Globalization.CultureInfo.InvariantCulture), System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                LogErrorDetails(ex);
                return date;
            }
        }

        /// <summary>
        /// Keeps only the ASCII digits 0 to 9, '+' and '#', in their original order. Example: "+1
        /// (555) 123-4567" becomes "+15551234567". number must not be null, since the foreach reads
        /// it directly.
        /// </summary>
        public static string GetCorrectPhoneNumber(string number)
        {
            var pNumber = new System.Text.StringBuilder();
                
            foreach (var digit in number)
            {
                switch (digit)
                {
                    case '0':
                        pNumber.Append(digit);
                        break;

                    case '1':
                        pNumber.Append(digit);
                        break;

                    case '2':
                        pNumber.Append(digit);
                        break;

                    case '3':
                        pNumber.Append(digit);
                        break;

                    case '4':
                        pNumber.Append(digit);
                        break;

                    case '5':
                        pNumber.Append(digit);
                        break;

                    case '6':
                        pNumber.Append(digit);
                        break;

                    case '7':
                        pNumber.Append(digit);
                        break;

                    case '8':
                        pNumber.Append(digit);
                        break;

                    case '9':
                        pNumber.Append(digit);
                        break;

                    case '+':
                        pNumber.Append(digit);
                        break;

                    case '#':
                        pNumber.Append(digit);
                        break;

                    default:
                        break;
                }
            }
            return pNumber.ToString();
        }

        /// <summary>
        /// price becomes the event's value to sum, and content details and currency go in the
        /// bundle. A new logger is created from the application context on each call.
        /// </summary>
        public static void LogAddToCartEvent(string contentData, string contentID, string contentType, string currency, double price)
        {
            var bundle = new Bundle();
            bundle.PutString(AppEventsConstants.EventParameterContent, contentData);
            bundle.PutString(AppEventsConstants.EventParameterContentId, contentID);
            bundle.PutString(AppEventsConstants.EventParameterContentType, contentType);
            bundle.PutString(AppEventsConstants.EventParameterCurrency, currency);

            AppEventsLogger logger = AppEventsLogger.NewLogger(Application.Context);
            logger.LogEvent(AppEventsConstants.EventNameAddedToCart, price, bundle);
        }

        /// <summary>
        /// Uses the purchase call, which takes the amount as a Java BigDecimal and a
        /// java.util.Currency. Currency.GetInstance throws for a code that is not a supported ISO
        /// 4217 code. The item count is stored as a string here, while LogInitiateCheckoutEvent
        /// stores it as an int.
        /// </summary>
        public static void LogPurchaseEvent(double purchaseAmount, string currency, string contentID, string contentData, 
            string contentType, string numItems, string paymentInfo) 
        { 
            var bundle = new Bundle(); 
            bundle.PutString(AppEventsConstants.EventParameterContent, contentData);
            bundle.PutString(AppEventsConstants.EventParameterContentId, contentID);
            bundle.PutString(AppEventsConstants.EventParameterContentType, contentType);
            bundle.PutString(AppEventsConstants.EventParameterNumItems, numItems);
            bundle.PutString(AppEventsConstants.EventParameterPaymentInfoAvailable, paymentInfo);

            AppEventsLogger logger = AppEventsLogger.NewLogger(Application.Context);
            logger.LogPurchase(BigDecimal.ValueOf(purchaseAmount), Currency.GetInstance(currency), bundle);
        }

        /// <summary>
        /// Sends only the registration method, with no value to sum.
        /// </summary>
        public static void LogCompleteRegistrationEvent(string registrationMethod) 
        { 
            Bundle bundle = new Bundle(); 
            bundle.PutString(AppEventsConstants.EventParameterRegistrationMethod, registrationMethod);

            AppEventsLogger logger = AppEventsLogger.NewLogger(Application.Context);
            logger.LogEvent(AppEventsConstants.EventNameCompletedRegistration, bundle);
        }

        /// <summary>
        /// Same bundle as LogAddToCartEvent, sent as the viewed-content event.
        /// </summary>
        public static void LogViewContentEvent(string contentData, string contentID, string contentType, 
            string currency, double price) 
        { 
            var bundle = new Bundle(); 
            bundle.PutString(AppEventsConstants.EventParameterContent, contentData);
            bundle.PutString(AppEventsConstants.EventParameterContentId, contentID);
            bundle.PutString(AppEventsConstants.EventParameterContentType, contentType);
            bundle.PutString(AppEventsConstants.EventParameterCurrency, currency);

            AppEventsLogger logger = AppEventsLogger.NewLogger(Application.Context);
            logger.LogEvent(AppEventsConstants.EventNameViewedContent, price, bundle);
        }

        /// <summary>
        /// numItems is stored as an integer and totalPrice becomes the value to sum.
        /// </summary>
        public static void LogInitiateCheckoutEvent(string contentData, string contentID, string contentType, 
            int numItems, string paymentInfoAvailable, string currency, double totalPrice) 
        { 
            var bundle = new Bundle(); 
            bundle.PutString(AppEventsConstants.EventParameterContent, contentData); 
            bundle.PutString(AppEventsConstants.EventParameterContentId, contentID); 
            bundle.PutString(AppEventsConstants.EventParameterContentType, contentType); 
            bundle.PutInt(AppEventsConstants.EventParameterNumItems, numItems); 
            bundle.PutString(AppEventsConstants.EventParameterPaymentInfoAvailable, paymentInfoAvailable); 
            bundle.PutString(AppEventsConstants.EventParameterCurrency, currency);

            AppEventsLogger logger = AppEventsLogger.NewLogger(Application.Context);
            logger.LogEvent(AppEventsConstants.EventNameInitiatedCheckout, totalPrice, bundle);
        }
    }
}
