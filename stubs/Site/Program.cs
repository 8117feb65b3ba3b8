// Stand-in for the restaurant's web site: an HTTP server on the loopback address it is given.
// Serves the menu data file beside it, takes the token and Facebook sign-in posts, serves a small
// picture under /images/, and answers every other GET with a small page naming its path.
// Prints each request on one line: method, path and query, AuthorizationToken header, body.
using System;
using System.IO;
using System.Net;
using System.Text;

static class SiteProgram
{
    static readonly byte[] picture = Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==");

    static void Main(string[] args)
    {
        var prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
        var listener = new HttpListener();
        listener.Prefixes.Add(prefix.EndsWith("/") ? prefix : prefix + "/");
        listener.Start();
        Console.WriteLine("site: listening on " + prefix);
        while (true)
        {
            var context = listener.GetContext();
            try
            {
                Answer(context);
            }
            catch (Exception e)
            {
                Console.WriteLine("site: error " + e.Message);
                context.Response.StatusCode = 500;
                context.Response.Close();
            }
        }
    }

    static void Answer(HttpListenerContext context)
    {
        var request = context.Request;
        var body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
        Console.WriteLine("site: " + request.HttpMethod + " " + request.Url.PathAndQuery
            + " AuthorizationToken=" + (request.Headers["AuthorizationToken"] ?? "(none)")
            + (body.Length > 0 ? " body=" + body : string.Empty));
        var path = request.Url.AbsolutePath;
        var response = context.Response;
        byte[] content;
        if (request.HttpMethod == "GET" && path == "/api/MobileApp/AppMenu")
        {
            response.ContentType = "application/json";
            // Links in the menu that leave the app's pages point back at this site.
            var site = request.Url.GetLeftPart(UriPartial.Authority);
            content = Encoding.UTF8.GetBytes(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "menu.json")).Replace("{site}", site));
        }
        else if (request.HttpMethod == "POST" && (path == "/api/MobileApp/SetFirebaseRegistrationId" || path == "/Login/AppSignInWithFacebook"))
        {
            content = Array.Empty<byte>();
        }
        else if (request.HttpMethod == "GET" && path.StartsWith("/images/"))
        {
            response.ContentType = "image/png";
            content = picture;
        }
        else if (request.HttpMethod == "GET")
        {
            response.ContentType = "text/html";
            response.Headers.Add("Set-Cookie", "visit=" + Guid.NewGuid().ToString("N") + "; Path=/");
            content = Encoding.UTF8.GetBytes("<html><head><title>" + WebUtility.HtmlEncode(path) + "</title></head><body>" + WebUtility.HtmlEncode(path) + "</body></html>");
        }
        else
        {
            response.StatusCode = 404;
            content = Array.Empty<byte>();
        }
        response.ContentLength64 = content.Length;
        response.OutputStream.Write(content, 0, content.Length);
        response.Close();
    }
}
