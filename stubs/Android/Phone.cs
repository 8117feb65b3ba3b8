// Stand-in: the phone itself, as the Android stand-ins below see it. Holds the device's settings
// (set by stubs/Device from its start options), its main-thread queue, its data folder, open
// prompts, the notification tray, and the one place where the stand-ins print what the phone shows.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PhoneHost
{
    public static class Phone
    {
        static readonly object printLock = new object();
        public static string DataDir = Path.GetFullPath("device-data");
        public static HashSet<string> InstalledApps = new HashSet<string>();
        public static HashSet<string> DeniedPermissions = new HashSet<string>();
        public static bool Gps = true;
        public static string Calendars = "editable";
        public static bool NotificationsOn = true;
        public static bool NetworkOn = true;
        public static int SdkInt = 34;
        public static readonly string[] LocationPermissions = { Android.Manifest.Permission.AccessCoarseLocation, Android.Manifest.Permission.AccessFineLocation };
        public static readonly MainLooper Looper = new MainLooper();
        public static readonly List<Prompt> Prompts = new List<Prompt>();
        public static readonly List<string> Toasts = new List<string>();
        public static readonly List<Android.Content.BroadcastReceiver> Receivers = new List<Android.Content.BroadcastReceiver>();
        public static Android.App.Activity CurrentActivity;
        public static object ShownDialog;
        public static Func<Android.Content.Intent, bool> StartActivityHandler;

        public static void Print(string line)
        {
            lock (printLock)
            {
                Console.Out.WriteLine(line);
                Console.Out.Flush();
            }
        }

        public static string DataFile(string name)
        {
            Directory.CreateDirectory(DataDir);
            return Path.Combine(DataDir, name);
        }

        public static string AndroidId
        {
            get
            {
                var file = DataFile("android_id");
                if (!File.Exists(file))
                {
                    File.WriteAllText(file, Guid.NewGuid().ToString("N").Substring(0, 16));
                }
                return File.ReadAllText(file).Trim();
            }
        }

        public static void RunOnMain(Action action) => Looper.Post(_ => action(), null);

        /// <summary>Every type loaded in the process, the app's included.</summary>
        public static IEnumerable<Type> LoadedTypes => AppDomain.CurrentDomain.GetAssemblies()
            .SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException) { return Type.EmptyTypes; } });

        /// <summary>An alert or request the user must answer; answer settles the oldest.</summary>
        public static Task<bool> Ask(string text)
        {
            var prompt = new Prompt { Text = text };
            lock (Prompts) Prompts.Add(prompt);
            Print("prompt: " + text);
            return prompt.Answer.Task;
        }

        public static bool AnswerOldest(bool yes)
        {
            Prompt prompt;
            lock (Prompts)
            {
                prompt = Prompts.FirstOrDefault();
                if (prompt == null) return false;
                Prompts.RemoveAt(0);
            }
            prompt.Answer.SetResult(yes);
            return true;
        }

        /// <summary>Permission as the device grants it; the notification permission is the notifications setting.</summary>
        public static bool IsGranted(string permission) => permission == Android.Manifest.Permission.PostNotifications
            ? NotificationsOn
            : !DeniedPermissions.Contains(permission);

        /// <summary>One request for the permissions not granted; the answer applies to all of them.</summary>
        public static async void RequestPermissions(string[] permissions)
        {
            var asked = permissions.Where(p => !IsGranted(p)).ToList();
            if (asked.Count == 0) return;
            if (!await Ask("permission request " + string.Join(", ", asked))) return;
            NotificationsOn |= asked.Contains(Android.Manifest.Permission.PostNotifications);
            DeniedPermissions.ExceptWith(asked);
        }

        public static void Kill(int pid)
        {
            Print("process ended");
            Environment.Exit(0);
        }
    }

    /// <summary>The phone's own network: while it is off, the app's HTTP requests fail to connect.</summary>
    public class PhoneNetwork : System.Net.IWebProxy
    {
        public System.Net.ICredentials Credentials { get; set; }
        public Uri GetProxy(Uri destination) => new Uri("http://127.0.0.1:9");
        public bool IsBypassed(Uri host) => Phone.NetworkOn;
    }

    public class Prompt
    {
        public string Text;
        public readonly TaskCompletionSource<bool> Answer = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
    }

    /// <summary>
    /// The main thread's queue. Async work started on it counts until it ends, and the stand-ins
    /// that load in the background count in Busy, so the device knows when the app is idle.
    /// </summary>
    public sealed class MainLooper : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        int operations;
        public static int Busy;
        public Thread Thread;

        public bool IsMainThread => Thread.CurrentThread == Thread;

        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread) { d(state); return; }
            using var done = new ManualResetEventSlim();
            Post(_ => { try { d(state); } finally { done.Set(); } }, null);
            done.Wait();
        }

        public override void OperationStarted() => Interlocked.Increment(ref operations);
        public override void OperationCompleted() => Interlocked.Decrement(ref operations);
        public override SynchronizationContext CreateCopy() => this;

        public void Attach()
        {
            Thread = Thread.CurrentThread;
            SetSynchronizationContext(this);
        }

        public bool RunOne(int waitMs)
        {
            if (!queue.TryTake(out var action, waitMs)) return false;
            try
            {
                action();
            }
            catch (Exception e)
            {
                Phone.Print("crash: " + e);
                Environment.Exit(1);
            }
            return true;
        }

        bool Idle
        {
            get
            {
                bool waitingForUser;
                lock (Phone.Prompts) waitingForUser = Phone.Prompts.Count > 0;
                return queue.Count == 0 && Volatile.Read(ref Busy) == 0 && (operations <= 0 || waitingForUser);
            }
        }

        /// <summary>Runs queued work until nothing has been pending for a short while.</summary>
        public void RunUntilIdle(int maxMs = 15000)
        {
            var until = DateTime.UtcNow.AddMilliseconds(maxMs);
            int quiet = 0;
            while (DateTime.UtcNow < until && quiet < 4)
            {
                if (RunOne(20)) { quiet = 0; continue; }
                quiet = Idle ? quiet + 1 : 0;
            }
        }
    }
}
