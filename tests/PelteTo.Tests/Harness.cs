/*
 * Runs the two programs under test as dotnet child processes and talks to each by lines of text.
 * Site starts the web server once per test run on a free loopback port and keeps every line it
 * prints; a test takes a Mark and later reads the requests since then with Since. Phone starts a
 * device process pointed at that server through PELTETO_SITE_URL, with its own data folder, and
 * reads its output up to the "ready" line after each command. Tests run one at a time because the
 * site's log and Phone.Created are shared, and RemoveDataFolders deletes the folders once each
 * test ends.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: PelteTo.Tests.RemoveDataFolders]

namespace PelteTo.Tests
{
    /// <summary>The Site replacement on a free loopback port, started once for all tests.</summary>
    public class Site : IDisposable
    {
        /// <summary>
        /// Lazy starts the process for the first test that reads Shared; every later test reuses
        /// the same server.
        /// </summary>
        static readonly Lazy<Site> shared = new Lazy<Site>(() => new Site());
        public static Site Shared => shared.Value;
        readonly Process process;
        readonly List<string> lines = new List<string>();
        public string Url { get; }

        Site()
        {
            // Binding port 0 lets the OS pick a free port; the probe is stopped so that the site
            // can bind that port itself.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port;
            process = Start("Site.dll", Url + "/");
            var started = new ManualResetEventSlim();
            process.OutputDataReceived += (s, e) =>
            {
                if (e.Data == null) return;
                lock (lines) lines.Add(e.Data);
                // The constructor waits for this line so that no test sends a request before the
                // listener accepts it.
                if (e.Data.StartsWith("site: listening")) started.Set();
            };
            process.BeginOutputReadLine();
            // The site gets 20 seconds to start; after that the constructor fails the test.
            Assert.True(started.Wait(20000), "the site did not start");
            // No test disposes the shared site, so it is killed when the test host exits.
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Dispose();
        }

        public static Process Start(string dll, string arguments, IDictionary<string, string> environment = null)
        {
            // The dll is taken from the test output folder and quoted so that paths with spaces
            // still work.
            var info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, dll) + "\" " + arguments)
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            // These entries are added to the environment the child inherits, replacing any
            // variables of the same name.
            foreach (var kv in environment ?? new Dictionary<string, string>()) info.Environment[kv.Key] = kv.Value;
            return Process.Start(info);
        }

        /// <summary>
        /// The number of lines printed so far, which is the index Since starts reading from.
        /// </summary>
        public int Mark { get { lock (lines) return lines.Count; } }

        /// <summary>The requests printed since the mark, waiting a while for one that matches.</summary>
        public List<string> Since(int mark, Func<string, bool> until = null)
        {
            // Polls every 50 ms for up to ten seconds. With no predicate it returns at once; at
            // the deadline it returns whatever it has, so the caller's assertion reports what was
            // seen.
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (true)
            {
                List<string> now;
                lock (lines) now = lines.Skip(mark).ToList();
                if (until == null || now.Any(until) || DateTime.UtcNow > deadline) return now;
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            // Kill throws InvalidOperationException when the process has already exited; that case
            // is ignored.
            try { process.Kill(); } catch (InvalidOperationException) { }
        }
    }

    /// <summary>One run of the device program: the app's process on a phone.</summary>
    public class Phone : IDisposable
    {
        readonly Process process;
        readonly BlockingCollection<string> output = new BlockingCollection<string>();
        public List<string> Log { get; } = new List<string>();
        public string DataDir { get; }

        /// <summary>The data folders made for phones in the running test.</summary>
        public static readonly List<string> Created = new List<string>();

        /// <summary>
        /// Passing an existing dataDir models a restart of the app on the same phone. Only folders
        /// made here are added to Created.
        /// </summary>
        public Phone(string options = "", string dataDir = null, string timeZone = null, string locale = null)
        {
            DataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "pelteto-" + Guid.NewGuid().ToString("N"));
            if (dataDir == null) Created.Add(DataDir);
            var environment = new Dictionary<string, string> { ["PELTETO_SITE_URL"] = Site.Shared.Url };
            if (timeZone != null) environment["TZ"] = timeZone;
            if (locale != null) environment["LC_ALL"] = locale;
            process = Site.Start("Device.dll", "--data \"" + DataDir + "\" " + options, environment);
            // A null line marks the end of stdout; CompleteAdding then makes Ended true and ends
            // Read's wait.
            process.OutputDataReceived += (s, e) => { if (e.Data != null) output.Add(e.Data); else output.CompleteAdding(); };
            // stderr lines are merged into the same queue with a prefix, so they appear in what a
            // command returns.
            process.ErrorDataReceived += (s, e) => { if (e.Data != null) output.Add("stderr: " + e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // Holds what the device printed during start-up, before its first "ready".
            Started = Read();
        }

        public List<string> Started { get; }
        public bool Ended => output.IsCompleted;

        List<string> Read()
        {
            var lines = new List<string>();
            // Waits up to 30 seconds for each line; a timeout or finished output returns the lines
            // gathered so far.
            while (output.TryTake(out var line, TimeSpan.FromSeconds(30)))
            {
                Log.Add(line);
                // "ready" marks the device as idle. It is kept in Log but left out of the returned
                // lines.
                if (line == "ready") return lines;
                lines.Add(line);
                // Any crash line fails the test at once, with the whole Log as the message.
                Assert.False(line.StartsWith("crash:"), string.Join("\n", Log));
            }
            return lines;
        }

        /// <summary>Types one command and returns what the device printed until it was idle again.</summary>
        public List<string> Do(string command)
        {
            process.StandardInput.WriteLine(command);
            return Read();
        }

        public string Screen() => string.Join("\n", Do("screen"));

        public void Dispose()
        {
            // WaitForExit lets the process let go of its data folder before RemoveDataFolders
            // deletes it.
            try { process.Kill(); process.WaitForExit(); } catch (InvalidOperationException) { }
        }
    }

    /// <summary>Removes the data folders of the phones that a test started, once it ends.</summary>
    public class RemoveDataFolders : Xunit.Sdk.BeforeAfterTestAttribute
    {
        public override void After(System.Reflection.MethodInfo methodUnderTest)
        {
            // Deleted recursively; folders that were never created on disk are skipped.
            foreach (var folder in Phone.Created.Where(Directory.Exists)) Directory.Delete(folder, true);
            Phone.Created.Clear();
        }
    }
}

namespace PelteTo.Tests
{
    public static class Check
    {
        /// <summary>The query of a requested address, read as the site reads it.</summary>
        public static System.Collections.Specialized.NameValueCollection Query(string line)
        {
            // With no '?' the start is 0. The query ends at the first space, which in a site line
            // comes before " AuthorizationToken=".
            var start = line.IndexOf('?') + 1;
            var end = line.IndexOf(' ', start);
            return System.Web.HttpUtility.ParseQueryString(line.Substring(start, (end < 0 ? line.Length : end) - start));
        }

        /// <summary>The device JSON that a page address carries Base64-encoded in its appurl.</summary>
        public static Newtonsoft.Json.Linq.JObject AppUrl(string line) =>
            Newtonsoft.Json.Linq.JObject.Parse(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(Query(line)["appurl"])));

        /// <summary>
        /// Opens a new connection on each call to the database file in the phone's Documents
        /// folder.
        /// </summary>
        public static SQLite.SQLiteConnection Db(Phone phone) =>
            new SQLite.SQLiteConnection(Path.Combine(phone.DataDir, "Documents", "SQLiteEx.db3"), true);

        /// <summary>
        /// Newtonsoft's default settings keep property names exactly as written in the anonymous
        /// objects.
        /// </summary>
        public static string Json(object value) => Newtonsoft.Json.JsonConvert.SerializeObject(value);

        /// <summary>The page's message for a key, as the site's script sends it.</summary>
        public static string Page(string key, object value) => "page " + Json(new { key, value });
    }
}
