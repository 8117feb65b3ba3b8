/*
 * Renders the shared HybridWebView control as an Android WebView and sets up a two-way bridge
 * between page script and app code. OnElementChanged builds the native view once and loads the
 * element's Uri with an AuthorizationToken header. It also injects a script function that forwards
 * page data through JSBridge to the element, and subscribes CallNativeMethod to the element's
 * event. CallNativeMethod turns command strings into reloads, cookie clearing, navigation, back
 * handling or process exit. CustomWebViewClient drives the ShowProgressBar message and logs
 * errors, and ChromeClient grants geolocation only to the host accepted by IsSiteUrl.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime;
using PelteTo.Models;
using PelteTo.Utilities;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using OperationCanceledException = System.OperationCanceledException;
using PelteTo.CustomControls;
using System.Linq;
using Firebase.Crashlytics;
using Java.Interop;
using Org.Json;

[assembly: ExportRenderer(typeof(HybridWebView), typeof(PelteTo.Droid.CustomRenderer.HybridWebViewRenderer))]

namespace PelteTo.Droid.CustomRenderer
{
    /// <summary>
    /// Hybrid web view renderer.
    /// </summary>
    public class HybridWebViewRenderer : ViewRenderer<HybridWebView, global::Android.Webkit.WebView>
    {        
        /// <summary>
        /// The JS script.
        /// </summary>
        const string JavaScriptFunction = "function invokeCSharpAction(data){jsBridge.invokeAction(data);}";

        /// <summary>
        /// The web view.
        /// </summary>
        global::Android.Webkit.WebView webView;
        private bool isNavBarNeedToShow = true;
        /// <summary>
        /// Counts back presses made with nowhere to go back to: 1 shows the warning toast and 2
        /// ends the process. It is reset to 0 only when a back navigation succeeds.
        /// </summary>
        int count;
        private bool hide;
        private bool show;
        /// <summary>
        /// Context passed to the constructor; used to create the WebView, show toasts and clear
        /// cookies.
        /// </summary>
        Context contextAndroid;
        private DateTime recordedTimeStamp;

        /// <summary>
        /// Initializes a new instance of the <see cref="HybridWebViewRenderer"/> class.
        /// </summary>
        /// <param name="context">Context.</param>
        public HybridWebViewRenderer(Context context) : base(context)
        {
            contextAndroid = context;
        }

        /// <summary>
        /// Optional static hook for supplying a custom chrome client; when it is unset or returns
        /// null, a plain ChromeClient is used.
        /// </summary>
        public static Func<HybridWebViewRenderer, ChromeClient> GetWebChromeClientDelegate;
        PelteTo.CustomControls.HybridWebView hybridV;

        /// <summary>
        /// Raises the element changed event.
        /// </summary>
        /// <param name="e">E.</param>
        protected override void OnElementChanged(ElementChangedEventArgs<PelteTo.CustomControls.HybridWebView> e)
        {
            try
            {
                base.OnElementChanged(e);
                // The native WebView is built only on the first call. Later element swaps keep the
                // same view and only rebind the bridge, the URL and the event below.
                if(Control==null)
                {
                    hybridV = e.NewElement;
                    webView = new global::Android.Webkit.WebView(contextAndroid);
                    webView.Settings.JavaScriptEnabled = true;
                    if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.KitkatWatch)
                    {
                        webView.SetLayerType(LayerType.Hardware, null);
                    }
                    else
                    {
                        webView.SetLayerType(LayerType.Software, null);
                    }
                    webView.Settings.SetRenderPriority(WebSettings.RenderPriority.High);
                    webView.ScrollBarStyle = ScrollbarStyles.InsideOverlay;
                    webView.Settings.SetLayoutAlgorithm(WebSettings.LayoutAlgorithm.NarrowColumns);
                    webView.Settings.UseWideViewPort = true;
                    webView.Settings.SaveFormData = true;
                    webView.Settings.SetAppCacheEnabled(true);                    
                    webView.Settings.SetAppCachePath(Context.CacheDir.Path);
                    webView.OverScrollMode = OverScrollMode.Never;
                    string newUserAgent = webView.Settings.UserAgentString;
                    // Android WebView user agents carry a wv marker. Replace strips every
                    // occurrence of those two letters, so Android 10; wv) becomes Android 10; )
                    // and the page sees a browser-style agent.
                    if (newUserAgent.Contains("wv"))
                    {

                        newUserAgent = newUserAgent.Replace("wv", string.Empty);
                    }
                    webView.Settings.UserAgentString = newUserAgent;

                    if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Lollipop)
                    {
                        webView.SetWebViewClient(new CustomWebViewClient());
                        webView.SetWebChromeClient(GetWebChromeClient());
                    }
                    else
                    {
                        webView.SetWebViewClient(new CustomWebViewClient());
                        webView.SetWebChromeClient(GetWebChromeClient());
                    }
                    webView.LayoutParameters = new global::Android.Widget.LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                    SetNativeControl(webView);
                }                

                // For a reused view, the old element is cleaned up and its jsBridge removed; the
                // new element gets a fresh bridge below.
                if (e.OldElement != null)
                {
                    Control.RemoveJavascriptInterface("jsBridge");
                    e.OldElement.Cleanup();
                }

                if (e.NewElement != null)
                {
                    // The name jsBridge must match the object that JavaScriptFunction calls and
                    // the name removed above.
                    Control.AddJavascriptInterface(new JSBridge(this), "jsBridge");
                    Dictionary<string, string> headers = new Dictionary<string, string>();
                    // LoadUrl sends these extra headers only with this request, carrying
                    // App.AuthToken as it stands at this moment.
                    headers.Add("AuthorizationToken", App.AuthToken);
                    Control.LoadUrl(string.Format(Element.Uri), headers);
                    // Defines invokeCSharpAction(data) in the page; it forwards to
                    // JSBridge.InvokeAction and from there to the element's InvokeAction.
                    InjectJS(JavaScriptFunction);
                    Element.WebViewRendererEvent += CallNativeMethod;
                }
            }
            catch(Exception e2)
            {
                // Any failure during setup is only logged to Crashlytics by message; the exception
                // does not propagate further.
                FirebaseCrashlytics.Instance.Log(e2.Message);

            }
        }
                
        protected virtual ChromeClient GetWebChromeClient()
        {
            return GetWebChromeClientDelegate?.Invoke(this) ?? new ChromeClient();
        }

        /// <summary>
        /// Dispatches a command string raised by the element, and does nothing before the native
        /// view exists. Exact commands are checked first. A string containing the push-notification
        /// marker is treated as a marker,url pair, and any other string is opened as a URL.
        /// </summary>
        void CallNativeMethod(object eventType)
        {
            if (Control != null)
            {
                if (eventType.ToString().Equals("Reload"))
                {
                    Control.Reload();
                    return;
                }
                if (eventType.ToString().Equals("ClearCache"))
                {
                    // Deletes cookies for the currently shown URL and marks the app as signed out,
                    // without reloading the page.
                    PelteTo.Utilities.Utility.DeleteAllAndroidCookies(Control.Url, contextAndroid);
                    App.IsAuth = false;
                    return;
                }

                if (eventType.ToString().Equals("SessionTimeOut"))
                {
                    Control.ClearHistory();
                    Control.EvaluateJavascript("location.href='" + Constants.LandingPageUrl + "';", null);
                    return;
                }
                if (eventType.ToString().Equals("GoBack"))
                {
                    // On any page whose URL contains /Login, back never navigates: the first press
                    // warns and the second ends the process. count is not reset in this branch.
                    if (Control.Url.Contains("/Login"))
                    {
                        count++;
                        if (count == 1)
                        {
                            Toast.MakeText(contextAndroid, Constants.WarningMessage, ToastLength.Short).Show();
                            return;
                        }
                        else if (count == 2)
                        {
                            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
                        }
                        return;
                    }
                    if (Control.CanGoBack())
                    {
                        count = 0;
                        Control.GoBack();
                        return;
                    }
                    else
                    {
                        count++;
                        if (count == 1)
                        {
                            Toast.MakeText(contextAndroid, Constants.WarningMessage, ToastLength.Short).Show();
                            return;
                        }
                        else if (count == 2)
                        {
                            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
                            return;
                        }
                    }
                }
                else if (eventType.ToString().Contains(Constants.PushNotification))
                {
                    // Splitting with a limit of 2 keeps commas inside the URL, so
                    // marker,URL-with,commas yields URL-with,commas. A string with no comma has no
                    // index 1 and throws here.
                    var url = eventType.ToString().Split(new[] { ',' }, 2)[1];

                    Dictionary<string, string> headers = new Dictionary<string, string>();
                    // The auth token header is added only when the URL has the same scheme and
                    // host as the element's Uri, so other hosts do not receive it.
                    if (IsSiteUrl(url, Element?.Uri))
                    {
                        headers.Add("AuthorizationToken", App.AuthToken);
                    }

                    Control.LoadUrl(url, headers);
                    return;

                }
                else if (eventType.ToString().Equals("AfterFBSignInFromApp"))
                {
                    // Runs on the UI thread; exceptions from the login call are written to the
                    // console rather than rethrown.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(Constants.FBProfile))
                            {
                                await DependencyProvider.Instance.GetMenuManager.LoginWithFB(Constants.FBProfile);
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.ToString());
                        }
                    });
                }
                else
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // JSONObject.Quote turns the value into a quoted, escaped script string,
                        // so a quote or backslash in it cannot end the literal early.
                        Control.EvaluateJavascript("location.href=" + JSONObject.Quote(eventType.ToString()) + ";", null);
                    });
            }
        }

        /// <summary>
        /// True only when both strings parse as absolute URIs with equal scheme and host, ignoring
        /// case; port and path are not compared. An https URL on the site's host with any path
        /// matches, the same host over http does not, and null or relative input gives false.
        /// </summary>
        internal static bool IsSiteUrl(string url, string siteUrl)
        {
            return System.Uri.TryCreate(url, UriKind.Absolute, out System.Uri target)
                && System.Uri.TryCreate(siteUrl, UriKind.Absolute, out System.Uri site)
                && string.Equals(target.Scheme, site.Scheme, StringComparison.OrdinalIgnoreCase)
                && string.Equals(target.Host, site.Host, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Dispose the specified disposing.
        /// </summary>
        /// <returns>The dispose.</returns>
        /// <param name="disposing">If set to <c>true</c> disposing.</param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            UnsubscribeEvents();
        }
        /// <summary>
        /// Disposes the element captured when the native view was created; called from Dispose
        /// after the base renderer is torn down.
        /// </summary>
        public void UnsubscribeEvents()
        {
            hybridV?.Dispose();
        }

        /// <summary>
        /// Injs the javascript.
        /// </summary>
        /// <param name="script">Script.</param>
        void InjectJS(string script)
        {
            if (Control != null)
            {
                Control.LoadUrl(string.Format("javascript: {0}", script));
            }
}
    }

    /// <summary>
    /// Object exposed to page script as jsBridge; each call is forwarded to the renderer's current
    /// element.
    /// </summary>
    public class JSBridge : Java.Lang.Object
    {
        /// <summary>
        /// Held weakly so the bridge, which the Java side of the WebView holds, does not keep the
        /// renderer alive; once the renderer is collected, calls are dropped.
        /// </summary>
        readonly WeakReference<HybridWebViewRenderer> hybridWebViewRenderer;

        public JSBridge(HybridWebViewRenderer hybridRenderer)
        {
            hybridWebViewRenderer = new WeakReference<HybridWebViewRenderer>(hybridRenderer);
        }

        /// <summary>
        /// JavascriptInterface exposes the method to script, and Export gives it the Java name
        /// invokeAction that JavaScriptFunction calls. Android calls such methods on a WebView
        /// background thread.
        /// </summary>
        [JavascriptInterface]
        [Export("invokeAction")]
        public void InvokeAction(string data)
        {
            try
            {
                if (hybridWebViewRenderer != null && hybridWebViewRenderer.TryGetTarget(out HybridWebViewRenderer hybridRenderer))
                {
                    hybridRenderer.Element.InvokeAction(data);
                }
            }
            catch(Exception e)
            {
                FirebaseCrashlytics.Instance.Log(e.Message);

            }
        }
    }
    /// <summary>
    /// Keeps navigation inside the WebView and reports loading through the ShowProgressBar message:
    /// Y when a page starts loading, N when it finishes or a load error occurs.
    /// </summary>
    public class CustomWebViewClient : WebViewClient
    {
        public CustomWebViewClient() : base()
        {
        }
        public override void OnPageStarted(global::Android.Webkit.WebView view, string url, Bitmap favicon)
        {
            base.OnPageStarted(view, url, favicon);
            MessagingCenter.Send("Y", "ShowProgressBar");
        }

        
        public override void OnPageFinished(global::Android.Webkit.WebView view, string url)
        {
            base.OnPageFinished(view, url);
            MessagingCenter.Send("N", "ShowProgressBar");
        }

        public override void OnReceivedError(global::Android.Webkit.WebView view, IWebResourceRequest request, WebResourceError error)
        {            
            MessagingCenter.Send("N", "ShowProgressBar");            
            FirebaseCrashlytics.Instance.RecordException(Java.Lang.Throwable.FromException(new Exception(error.Description)));
        }

        public override void OnReceivedHttpError(global::Android.Webkit.WebView view, IWebResourceRequest request, WebResourceResponse errorResponse)
        {
            FirebaseCrashlytics.Instance.RecordException(Java.Lang.Throwable.FromException(new Exception(errorResponse.ToString())));
        }

        public override bool ShouldOverrideUrlLoading(global::Android.Webkit.WebView view, IWebResourceRequest request)
        {
            // Returning false lets this WebView load every link itself rather than handing it to
            // another app.
            return false;
        }

        public override WebResourceResponse ShouldInterceptRequest(global::Android.Webkit.WebView view, IWebResourceRequest request)
        {
            return base.ShouldInterceptRequest(view, request);
        }
    }

    public class ChromeClient : WebChromeClient
    {
        /// <summary>
        /// The final false means the choice is not retained, so each later request from an origin
        /// is decided again here.
        /// </summary>
        public override void OnGeolocationPermissionsShowPrompt(string origin, GeolocationPermissions.ICallback callback)
        {
            // Only the app's own site gets the location that the user allowed the app.
            callback.Invoke(origin, HybridWebViewRenderer.IsSiteUrl(origin, Constants.LandingPageUrl), false);
        }
    }
}
