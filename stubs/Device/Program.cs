// Stand-in for the phone: starts the app's launcher activity with an intent as Android does, then
// runs one typed command a line on the main thread and prints "ready" once the app is idle.
// Its process is the app's process: when the app ends, the device ends.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Widget;
using Firebase.Messaging;
using PhoneHost;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

static class DeviceProgram
{
    static Assembly app;
    static FirebaseMessagingService service;

    static int Main(string[] args)
    {
        Phone.Looper.Attach();
        app = Assembly.Load("PelteTo");
        Phone.InstalledApps.UnionWith(new[] { "com.android.email", "com.android.dialer", "com.android.vending" });
        Intent intent = new Intent(Intent.ActionMain);
        string openNotification = null;
        for (int i = 0; i < args.Length; i++)
        {
            var value = i + 1 < args.Length ? args[i + 1] : string.Empty;
            switch (args[i])
            {
                case "--data": Phone.DataDir = System.IO.Path.GetFullPath(value); break;
                case "--installed": Phone.InstalledApps.Clear(); Phone.InstalledApps.UnionWith(List(value)); break;
                case "--deny": Phone.DeniedPermissions.UnionWith(List(value).SelectMany(PermissionNames)); break;
                case "--gps": Phone.Gps = value == "on"; break;
                case "--calendars": Phone.Calendars = value; break;
                case "--notifications": Phone.NotificationsOn = value == "on"; break;
                case "--network": Phone.NetworkOn = value == "on"; break;
                case "--sdk": Phone.SdkInt = int.Parse(value); break;
                case "--extra": var kv = value.Split('=', 2); intent.PutExtra(kv[0], kv[1]); break;
                case "--uri": intent = Copy(intent, Intent.ActionView, value); break;
                case "--notification": openNotification = value; break;
                default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
            }
            i++;
        }
        // From API 33 the notification permission and the notifications setting are one.
        if (Phone.DeniedPermissions.Remove(Android.Manifest.Permission.PostNotifications) && Phone.SdkInt >= 33) Phone.NotificationsOn = false;
        // The app's own files live in the data folder, as on a phone.
        Environment.SetEnvironmentVariable("HOME", Phone.DataDir);
        System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Phone.DataDir, "Documents"));
        Phone.StartActivityHandler = Launch;
        System.Net.Http.HttpClient.DefaultProxy = new PhoneNetwork();

        var commands = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.In.ReadLine()) != null) commands.Add(line);
            commands.Add("quit");
        }) { IsBackground = true }.Start();

        if (openNotification != null) Phone.RunOnMain(() => OpenNotification(int.Parse(openNotification)));
        else Phone.RunOnMain(() => Launch(intent));
        while (true)
        {
            Phone.Looper.RunUntilIdle();
            Phone.Print("ready");
            string command;
            while (!commands.TryTake(out command)) Phone.Looper.RunOne(20);
            Phone.Print("> " + command);
            if (command.Trim() == "quit") return 0;
            try
            {
                Run(command.Trim());
            }
            catch (Exception e) when (e is DeviceException || e is FormatException || e is ArgumentException || e is KeyNotFoundException)
            {
                Phone.Print("error: " + e.Message);
            }
        }
    }

    class DeviceException : Exception
    {
        public DeviceException(string message) : base(message) { }
    }

    static IEnumerable<string> List(string value) => value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    static IEnumerable<string> PermissionNames(string name) => name == "location"
        ? Phone.LocationPermissions
        : name == "notifications" ? new[] { Android.Manifest.Permission.PostNotifications } : new[] { name };

    static Intent Copy(Intent from, string action, string uri)
    {
        var intent = new Intent(action, Android.Net.Uri.Parse(uri));
        foreach (var key in from.Extras?.KeySet() ?? new List<string>()) intent.PutExtra(key, from.GetStringExtra(key));
        return intent;
    }

    static bool Launch(Intent intent)
    {
        // Every intent starts a new instance of the app's main launcher activity, whatever its
        // action or data, whereas Android chooses the activity by its intent filters and launch
        // mode.
        var type = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
        var activity = (Activity)Activator.CreateInstance(type);
        activity.Intent = intent;
        Phone.Print("start: " + type.Name + " " + intent.Save());
        activity.PerformCreate(null);
        activity.PerformStart();
        activity.PerformResume();
        return true;
    }

    static Activity Activity => Phone.CurrentActivity ?? throw new DeviceException("the app is not running");

    static Android.Webkit.WebView WebView => FormsAppCompatActivity.Renderers.Values.Select(r => r.View).OfType<Android.Webkit.WebView>().LastOrDefault()
        ?? throw new DeviceException("no web view is shown");

    static FirebaseMessagingService Service => service ??= (FirebaseMessagingService)Activator.CreateInstance(app.GetTypes().First(t =>
        typeof(FirebaseMessagingService).IsAssignableFrom(t)
        && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains("com.google.firebase.MESSAGING_EVENT"))));

    static Dictionary<string, string> PairsOf(string text)
    {
        // Values may hold spaces: a new pair starts at a word that holds '='.
        var result = new Dictionary<string, string>();
        string key = null;
        foreach (var word in text.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            var eq = word.IndexOf('=');
            if (eq > 0) { key = word.Substring(0, eq); result[key] = word.Substring(eq + 1); }
            else if (key != null) result[key] += " " + word;
            else throw new DeviceException("expected key=value, got " + word);
        }
        return result;
    }

    static void Run(string command)
    {
        var space = command.IndexOf(' ');
        var verb = space < 0 ? command : command.Substring(0, space);
        var rest = space < 0 ? string.Empty : command.Substring(space + 1).Trim();
        switch (verb)
        {
            case "screen": Screen(); break;
            case "tap": Tap(rest); break;
            case "page": WebView.CallFromPage("jsBridge", "invokeAction", rest); break;
            case "back": Activity.OnBackPressed(); break;
            case "home": Activity.PerformStop(); break;
            case "return": Activity.PerformStart(); Activity.PerformResume(); break;
            case "network":
                Phone.NetworkOn = rest == "on";
                foreach (var receiver in Phone.Receivers.Where(r => r.Filter?.Action == IntentFilter.ConnectivityChange).ToList())
                    receiver.OnReceive(Activity, new Intent(IntentFilter.ConnectivityChange));
                break;
            case "answer":
                if (!Phone.AnswerOldest(rest == "accept" || rest == "allow")) throw new DeviceException("nothing to answer");
                break;
            case "rate":
                var bar = (Phone.ShownDialog as AlertDialog)?.View?.All().OfType<RatingBar>().FirstOrDefault() ?? throw new DeviceException("no rating bar is shown");
                bar.Rating = float.Parse(rest, System.Globalization.CultureInfo.InvariantCulture);
                break;
            case "dialog":
                var dialog = Phone.ShownDialog as AlertDialog ?? throw new DeviceException("no dialog is shown");
                if (!dialog.Buttons.ContainsKey(rest)) throw new DeviceException("the dialog has no button " + rest);
                dialog.Press(rest);
                break;
            case "token": Service.OnNewToken(rest); break;
            case "push": Service.OnMessageReceived(new RemoteMessage(PairsOf(rest))); break;
            case "notification": OpenNotification(int.Parse(rest)); break;
            case "open":
                try { Android.App.Application.Context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(rest))); }
                catch (ActivityNotFoundException e) { throw new DeviceException(e.Message); }
                break;
            case "fb-login": FinishSignIn(PairsOf(rest)); break;
            case "fb-cancel": FinishSignIn(null); break;
            default: throw new DeviceException("unknown command " + verb);
        }
    }

    static void FinishSignIn(Dictionary<string, string> profile)
    {
        if (!Xamarin.Facebook.Login.LoginManager.Instance.Finish(profile)) throw new DeviceException("no Facebook sign-in was started");
    }

    static void OpenNotification(int number)
    {
        var tray = NotificationManager.Tray();
        if (number < 1 || number > tray.Count) throw new DeviceException("the tray has no notification " + number);
        var notification = tray[number - 1];
        if (notification.AutoCancel)
        {
            tray.RemoveAt(number - 1);
            NotificationManager.SaveTray(tray);
        }
        Android.App.Application.Context.StartActivity(Intent.Load(notification.Intent));
    }

    static IEnumerable<(Element Element, string Text)> Visible(Element element)
    {
        if (element is VisualElement v && (!v.IsVisible || Math.Abs(v.TranslationX) >= 1080 || Math.Abs(v.TranslationY) >= 2280)) yield break;
        if (element is NavigationPage nav)
        {
            if (nav.CurrentPage != null) foreach (var item in Visible(nav.CurrentPage)) yield return item;
            yield break;
        }
        if (element is Label label && !string.IsNullOrEmpty(label.Text)) yield return (element, label.Text);
        if (element is Image image && image.Source is FileImageSource file && !string.IsNullOrEmpty(file.File)) yield return (element, file.File);
        if (FormsAppCompatActivity.Renderers.TryGetValue(element, out var renderer) && renderer.View is Android.Webkit.WebView web)
            yield return (element, "web view " + web.Url);
        foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            foreach (var item in Visible(child)) yield return item;
    }

    static void Screen()
    {
        Phone.Print("screen:");
        foreach (var (element, text) in Visible(Xamarin.Forms.Application.Current.MainPage))
            Phone.Print("  " + (element is Label ? "label" : element is Image ? "image" : "view") + ": " + text);
        lock (Phone.Prompts) foreach (var prompt in Phone.Prompts) Phone.Print("  open " + prompt.Text);
        if (Phone.ShownDialog is AlertDialog dialog) Phone.Print("  " + dialog.Describe());
        lock (Phone.Toasts)
        {
            foreach (var toast in Phone.Toasts) Phone.Print("  toast: " + toast);
            Phone.Toasts.Clear();
        }
        var tray = NotificationManager.Tray();
        for (int i = 0; i < tray.Count; i++) Phone.Print("  tray " + (i + 1) + ": " + NotificationManager.Describe(tray[i]));
    }

    static void Tap(string text)
    {
        var target = Visible(Xamarin.Forms.Application.Current.MainPage).LastOrDefault(v => v.Text == text).Element
            ?? throw new DeviceException("nothing shown reads " + text);
        for (var element = target; element != null; element = element.Parent)
        {
            if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
            {
                foreach (var recognizer in view.GestureRecognizers.OfType<TapGestureRecognizer>().Distinct().ToList()) recognizer.SendTapped(view);
                return;
            }
        }
        throw new DeviceException(text + " does not take taps");
    }
}
