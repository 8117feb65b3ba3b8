// Stand-in for the Java side of Xamarin.Android (Java.Lang, Java.Net, Java.Math, Java.Util,
// Java.Interop, Java.IO, Org.Json, Android.Runtime): called members only, done with .NET.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose() => Dispose(true);
        protected virtual void Dispose(bool disposing) { }
    }

    public class Throwable : System.Exception
    {
        public Throwable(string message, System.Exception inner = null) : base(message, inner) { }
        public static Throwable FromException(System.Exception e) => new Throwable(e.GetType().Name + ": " + e.Message, e);
        public override string ToString() => Message;
    }

    public class Exception : Throwable
    {
        public Exception(string message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message) { }
    }

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException(string message) : base(message) { }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException(string message) : base(message) { }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }
        public string Path { get; }
    }
}

namespace Java.Interop
{
    /// <summary>Names a method that the page's script may call through a JavaScript interface.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}

namespace Java.Net
{
    public class URL : Java.Lang.Object
    {
        static readonly HttpClient http = new HttpClient();
        readonly string url;

        public URL(string url) { this.url = url; }

        /// <summary>An HTTP GET of the address; fails as Java does when the phone is offline.</summary>
        public Stream OpenStream()
        {
            // An HTTP error status throws HttpRequestException here, not a Java IOException or
            // FileNotFoundException.
            if (!PhoneHost.Phone.NetworkOn) throw new Java.Lang.Exception("java.net.UnknownHostException: " + url);
            var bytes = http.GetByteArrayAsync(url).GetAwaiter().GetResult();
            return new MemoryStream(bytes);
        }
    }
}

namespace Java.Math
{
    public class BigDecimal : Java.Lang.Object
    {
        readonly decimal value;
        BigDecimal(decimal value) { this.value = value; }
        /// <summary>
        /// Values outside decimal's range throw OverflowException here, where Java takes any finite
        /// double. Very small or very large values also print without the exponent form Java can
        /// use.
        /// </summary>
        public static BigDecimal ValueOf(double value) => new BigDecimal((decimal)value);
        public override string ToString() => value.ToString(CultureInfo.InvariantCulture);
    }
}

namespace Java.Util
{
    public class Currency : Java.Lang.Object
    {
        /// <summary>
        /// Only codes that some .NET culture's region uses count as valid here, so ISO 4217 codes
        /// that no region maps to throw, unlike Java.
        /// </summary>
        static readonly HashSet<string> codes = new HashSet<string>(CultureInfo.GetCultures(CultureTypes.SpecificCultures)
            .Select(c => { try { return new RegionInfo(c.Name).ISOCurrencySymbol; } catch (ArgumentException) { return null; } })
            .Where(c => c != null));

        Currency(string code) { CurrencyCode = code; }
        public string CurrencyCode { get; }

        /// <summary>Throws for a code that is not an ISO 4217 currency, as Java does.</summary>
        public static Currency GetInstance(string code)
        {
            if (code == null || !codes.Contains(code)) throw new Java.Lang.IllegalArgumentException("Unsupported ISO 4217 currency code: " + code);
            return new Currency(code);
        }

        public override string ToString() => CurrencyCode;
    }
}

namespace Org.Json
{
    public class JSONException : Java.Lang.Exception
    {
        public JSONException(string message) : base(message) { }
    }

    public class JSONObject : Java.Lang.Object
    {
        readonly Dictionary<string, string> values;

        public JSONObject(IDictionary<string, string> values) { this.values = new Dictionary<string, string>(values); }

        public bool Has(string name) => values.ContainsKey(name);

        public string GetString(string name)
        {
            if (!values.TryGetValue(name, out var value)) throw new JSONException("No value for " + name);
            return value;
        }

        /// <summary>The text as a JSON string literal, quotes included.</summary>
        public static string Quote(string text)
        {
            var sb = new StringBuilder("\"");
            foreach (var c in text ?? string.Empty)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '/': sb.Append("\\/"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            return sb.Append('"').ToString();
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute { }

    public static class ResourceIdManager
    {
        /// <summary>The ids are the designer's own constants here; nothing to update.</summary>
        public static void UpdateIdValues() { }
    }
}
