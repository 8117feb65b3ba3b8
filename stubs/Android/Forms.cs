// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android): Forms.Init gives
// the real Xamarin.Forms core its platform services on this phone; FormsAppCompatActivity creates the
// registered renderers and drives the Application's lifecycle as Forms does. No rendering.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PhoneHost;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    public static class Forms
    {
        static bool alertsHooked;

        public static Android.Content.Context Context { get; private set; }

        public static void Init(Android.Content.Context activity, Android.OS.Bundle bundle)
        {
            Context = activity;
            Device.PlatformServices = new PlatformServices();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            if (alertsHooked) return;
            alertsHooked = true;
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Forms), Page.AlertSignalName, async (page, args) =>
            {
                var buttons = "[" + string.Join("] [", new[] { args.Accept, args.Cancel }.Where(b => b != null)) + "]";
                args.SetResult(await Phone.Ask("alert \"" + args.Title + "\": " + args.Message + " " + buttons));
            });
        }

        class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        /// <summary>Forms' services on this phone: its main thread, timers, a ticker, and the opening of URIs.</summary>
        class PlatformServices : IPlatformServices
        {
            static readonly HttpClient http = new HttpClient();

            public bool IsInvokeRequired => !Phone.Looper.IsMainThread;
            /// <summary>
            /// Always light here; Forms on Android follows the device's dark or light setting.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public string RuntimePlatform => Device.Android;
            public void BeginInvokeOnMainThread(Action action) => Phone.RunOnMain(action);
            public Ticker CreateTicker() => new LooperTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => GetMD5Hash(input);
            public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
            /// <summary>
            /// Every name gives Color.Default here, where Forms on Android looks the name up among
            /// the platform's colors.
            /// </summary>
            public Color GetNamedColor(string name) => Color.Default;
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);
            /// <summary>
            /// No isolated storage in this stub: callers get null, not a store.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => null;
            /// <summary>
            /// Every native view measures 0 by 0 here, since nothing is rendered; Forms on Android
            /// measures the real view.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
            public void QuitApplication() => Phone.Kill(Environment.ProcessId);

            /// <summary>
            /// Fixed sizes in this stub, not scaled by the device's font settings as on Android.
            /// </summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Large: return 22;
                    default: return 18;
                }
            }

            public void OpenUriAction(Uri uri) =>
                Context.StartActivity(new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(uri.AbsoluteUri)));

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => Phone.RunOnMain(() => { if (!callback()) timer.Dispose(); }), null, interval, interval);
            }
        }

        /// <summary>Animation frames every 16 ms on the main thread; the phone counts as busy while they run.</summary>
        class LooperTicker : Ticker
        {
            Timer timer;

            protected override void EnableTimer()
            {
                if (timer != null) return;
                Interlocked.Increment(ref MainLooper.Busy);
                timer = new Timer(_ => Phone.RunOnMain(() => { if (timer != null) SendSignals(); }), null, 0, 16);
            }

            protected override void DisableTimer()
            {
                if (timer == null) return;
                timer.Dispose();
                timer = null;
                Interlocked.Decrement(ref MainLooper.Busy);
            }
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    using global::Android.Content;

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        void SetElement(VisualElement element);
        global::Android.Views.View View { get; }
    }

    public abstract class ViewRenderer<TView, TNativeView> : IVisualElementRenderer
        where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context) { Context = context; }

        public Context Context { get; }
        public TView Element { get; private set; }
        public TNativeView Control { get; private set; }
        public global::Android.Views.View View => Control;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            Element = (TView)element;
            OnElementChanged(new ElementChangedEventArgs<TView>(old, Element));
        }

        protected void SetNativeControl(TNativeView control) => Control = control;
        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e) { }
        protected virtual void Dispose(bool disposing) { }
        public void Dispose() => Dispose(true);
    }

    /// <summary>
    /// Hosts the Forms application: creates a renderer for each element whose type has one
    /// registered, and sends start, sleep and resume from the activity's lifecycle as Forms does.
    /// </summary>
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }
        public static readonly Dictionary<Element, IVisualElementRenderer> Renderers = new Dictionary<Element, IVisualElementRenderer>();

        Application application;
        bool started;
        bool sleeping;

        protected void LoadApplication(Application application)
        {
            this.application = application;
            Application.SetCurrentApplication(application);
            application.DescendantAdded += (sender, e) => AddRenderers(e.Element);
            AddRenderers(application);
        }

        void AddRenderers(Element element)
        {
            if (element is VisualElement visual && !Renderers.ContainsKey(element))
            {
                visual.IsPlatformEnabled = true;
                var type = Registrar.Registered.GetHandlerType(element.GetType());
                if (type != null && typeof(IVisualElementRenderer).IsAssignableFrom(type))
                {
                    var renderer = (IVisualElementRenderer)Activator.CreateInstance(type, this);
                    Renderers[element] = renderer;
                    renderer.SetElement(visual);
                }
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList()) AddRenderers(child);
            if (element is Application app && app.MainPage != null) AddRenderers(app.MainPage);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (started) return;
            started = true;
            application?.SendStart();
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (!sleeping) return;
            sleeping = false;
            application?.SendResume();
        }

        protected override void OnStop()
        {
            base.OnStop();
            sleeping = true;
            application?.SendSleep();
        }

        public override void OnBackPressed()
        {
            if (application?.MainPage?.SendBackButtonPressed() == true) return;
            base.OnBackPressed();
        }
    }
}
