// Stand-in for Android.Webkit: a web view with no rendering. LoadUrl runs the client's page
// callbacks around a real HTTP GET, keeps a history and the page's cookies; "javascript:" URLs change
// nothing; EvaluateJavascript understands only location.href = <string literal>.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PhoneHost;

namespace Android.Webkit
{
    [AttributeUsage(AttributeTargets.Method)]
    public class JavascriptInterfaceAttribute : Attribute { }

    public interface IValueCallback { void OnReceiveValue(Java.Lang.Object value); }

    public interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }
        IDictionary<string, string> RequestHeaders { get; }
    }

    class WebResourceRequest : IWebResourceRequest
    {
        public Android.Net.Uri Url { get; set; }
        public IDictionary<string, string> RequestHeaders { get; set; }
    }

    public class WebResourceError : Java.Lang.Object
    {
        public string Description { get; set; }
    }

    public class WebResourceResponse : Java.Lang.Object
    {
        public int StatusCode { get; set; }
        public string ReasonPhrase { get; set; }
        public override string ToString() => "HTTP " + StatusCode + " " + ReasonPhrase;
    }

    public class GeolocationPermissions
    {
        public interface ICallback { void Invoke(string origin, bool allow, bool retain); }
    }

    public class WebSettings : Java.Lang.Object
    {
        public enum RenderPriority { High = 1 }
        public enum LayoutAlgorithm { NarrowColumns = 2 }

        public bool JavaScriptEnabled { get; set; }
        public bool UseWideViewPort { get; set; }
        public bool SaveFormData { get; set; }
        public string UserAgentString { get; set; } = "Mozilla/5.0 (Linux; Android 14; wv) AppleWebKit/537.36 (KHTML, like Gecko) Version/4.0 Chrome/120.0 Mobile Safari/537.36";
        public void SetRenderPriority(RenderPriority priority) { }
        /// <summary>
        /// The layout algorithm is ignored in this stub, whereas Android uses it to lay out the
        /// page's text.
        /// </summary>
        public void SetLayoutAlgorithm(LayoutAlgorithm algorithm) { }
        public void SetAppCacheEnabled(bool enabled) { }
        public void SetAppCachePath(string path) { }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon) { }
        public virtual void OnPageFinished(WebView view, string url) { }
        public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error) { }
        public virtual void OnReceivedHttpError(WebView view, IWebResourceRequest request, WebResourceResponse errorResponse) { }
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;
        public virtual WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request) => null;
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual void OnGeolocationPermissionsShowPrompt(string origin, GeolocationPermissions.ICallback callback) { }
    }

    /// <summary>The web view's cookie jar, shared by all web views as Android's is.</summary>
    public class CookieManager : Java.Lang.Object
    {
        public static CookieManager Instance { get; } = new CookieManager();
        internal readonly CookieContainer Jar = new CookieContainer();

        public bool HasCookies => Jar.Count > 0;
        /// <summary>
        /// When no cookie matches a valid URL, this gives an empty string, whereas Android's
        /// CookieManager.getCookie gives null.
        /// </summary>
        public string GetCookie(string url) => Uri.TryCreate(url, UriKind.Absolute, out var uri) ? Jar.GetCookieHeader(uri) : null;

        public void RemoveAllCookies(IValueCallback callback)
        {
            // The callback is never called in this stub, whereas Android reports to it whether any
            // cookies were removed. Cookies are marked expired rather than taken out of the jar.
            foreach (Cookie cookie in Jar.GetAllCookies()) cookie.Expired = true;
            Phone.Print("cookies: all removed");
        }

        public void RemoveAllCookie() => RemoveAllCookies(null);
    }

    public class WebView : Android.Views.View
    {
        static readonly HttpClient http = new HttpClient(new HttpClientHandler { UseCookies = false, AllowAutoRedirect = true });
        readonly List<(string Url, IDictionary<string, string> Headers)> history = new List<(string, IDictionary<string, string>)>();
        readonly Dictionary<string, Java.Lang.Object> interfaces = new Dictionary<string, Java.Lang.Object>();
        int index = -1;
        int loadNumber;
        WebViewClient client = new WebViewClient();

        public WebView(Android.Content.Context context) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();
        public string Url => index >= 0 ? history[index].Url : null;

        public void SetWebViewClient(WebViewClient client) => this.client = client;
        /// <summary>
        /// The chrome client is dropped in this stub, so OnGeolocationPermissionsShowPrompt is
        /// never called, whereas Android calls it when a page asks for the device's location.
        /// </summary>
        public void SetWebChromeClient(WebChromeClient client) { }
        public void AddJavascriptInterface(Java.Lang.Object obj, string name) => interfaces[name] = obj;
        public void RemoveJavascriptInterface(string name) => interfaces.Remove(name);
        public void ClearCache(bool includeDiskFiles) { }
        public bool CanGoBack() => index > 0;

        public void LoadUrl(string url) => LoadUrl(url, null);

        public void LoadUrl(string url, IDictionary<string, string> headers)
        {
            // No page script runs here, so a "javascript:" URL changes nothing.
            if (url.StartsWith("javascript:")) return;
            history.RemoveRange(index + 1, history.Count - index - 1);
            history.Add((url, headers));
            index = history.Count - 1;
            Load(url, headers);
        }

        public void Reload()
        {
            if (index >= 0) Load(history[index].Url, history[index].Headers);
        }

        public void GoBack()
        {
            if (!CanGoBack()) return;
            index--;
            Load(history[index].Url, null);
        }

        public void ClearHistory()
        {
            if (index < 0) return;
            var current = history[index];
            history.Clear();
            history.Add(current);
            index = 0;
        }

        /// <summary>Runs "location.href = 'url';" by navigating there; other scripts are not understood.</summary>
        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            // The result callback is never called in this stub, whereas Android passes it the
            // script's result. Any script that does not start with location.href does nothing
            // here.
            var code = script.Trim().TrimEnd(';').Trim();
            const string prefix = "location.href";
            if (!code.StartsWith(prefix)) return;
            var literal = code.Substring(prefix.Length).TrimStart().TrimStart('=').Trim();
            LoadUrl(ParseStringLiteral(literal), null);
        }

        static string ParseStringLiteral(string literal)
        {
            var quote = literal[0];
            var sb = new StringBuilder();
            for (int i = 1; i < literal.Length && literal[i] != quote; i++)
            {
                var c = literal[i];
                if (c != '\\') { sb.Append(c); continue; }
                c = literal[++i];
                switch (c)
                {
                    case 'n': sb.Append('\n'); break;
                    case 't': sb.Append('\t'); break;
                    case 'r': sb.Append('\r'); break;
                    case 'u': sb.Append((char)Convert.ToInt32(literal.Substring(i + 1, 4), 16)); i += 4; break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        /// <summary>The page's script calls window.name.method(arg), as through addJavascriptInterface.</summary>
        public void CallFromPage(string name, string method, string argument)
        {
            if (!interfaces.TryGetValue(name, out var target)) throw new InvalidOperationException("the page has no " + name);
            var exported = target.GetType().GetMethods().First(m =>
                m.GetCustomAttribute<Java.Interop.ExportAttribute>()?.Name == method && m.GetCustomAttribute<JavascriptInterfaceAttribute>() != null);
            exported.Invoke(target, new object[] { argument });
        }

        void Load(string url, IDictionary<string, string> headers)
        {
            var number = ++loadNumber;
            var request = new WebResourceRequest { Url = Android.Net.Uri.Parse(url), RequestHeaders = headers ?? new Dictionary<string, string>() };
            // ShouldInterceptRequest and ShouldOverrideUrlLoading are never consulted in this
            // stub, whereas Android calls ShouldInterceptRequest for each resource request,
            // including the main page.
            client.OnPageStarted(this, url, null);
            Interlocked.Increment(ref MainLooper.Busy);
            Task.Run(() => Fetch(request)).ContinueWith(t =>
            {
                Phone.RunOnMain(() =>
                {
                    try
                    {
                        if (number != loadNumber) return;
                        var (status, reason) = t.Result;
                        if (status == 0) client.OnReceivedError(this, request, new WebResourceError { Description = reason });
                        else if (status >= 400) client.OnReceivedHttpError(this, request, new WebResourceResponse { StatusCode = status, ReasonPhrase = reason });
                        client.OnPageFinished(this, url);
                    }
                    finally
                    {
                        Interlocked.Decrement(ref MainLooper.Busy);
                    }
                });
            });
        }

        static async Task<(int Status, string Reason)> Fetch(WebResourceRequest request)
        {
            var url = request.Url.ToString();
            if (!Phone.NetworkOn) return (0, "net::ERR_INTERNET_DISCONNECTED");
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
                return (0, "net::ERR_UNKNOWN_URL_SCHEME");
            try
            {
                var message = new HttpRequestMessage(HttpMethod.Get, uri);
                foreach (var header in request.RequestHeaders) message.Headers.TryAddWithoutValidation(header.Key, header.Value ?? string.Empty);
                var cookies = CookieManager.Instance.Jar.GetCookieHeader(uri);
                if (cookies.Length > 0) message.Headers.Add("Cookie", cookies);
                using var response = await http.SendAsync(message);
                if (response.Headers.TryGetValues("Set-Cookie", out var set))
                {
                    foreach (var cookie in set) CookieManager.Instance.Jar.SetCookies(uri, cookie);
                }
                return ((int)response.StatusCode, response.ReasonPhrase);
            }
            catch (HttpRequestException e)
            {
                return (0, "net::ERR_CONNECTION_REFUSED " + e.Message);
            }
        }
    }
}
