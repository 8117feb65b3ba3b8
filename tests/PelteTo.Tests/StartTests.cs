/*
 * xUnit tests that launch the app on a simulated Phone against the shared test site, drive it with
 * text commands through Do, and check both the rendered screen text and the site's request log.
 * Each check of the log takes Site.Shared.Mark first and reads only the lines after it through
 * Since. Tests that need a restart save the phone's DataDir, let that phone be disposed, then
 * start a second Phone on the same directory.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using static PelteTo.Tests.Check;

namespace PelteTo.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Page event sent before any tap on a menu entry; every test that taps MENU, DRINKS or
        /// Sign In, or reads the PROMOTIONS label, sends it first.
        /// </summary>
        const string Slide = "page {\"key\":\"isHamburgerSliderClick\",\"value\":\"true\"}";

        [Fact]
        public void LaunchLoadsTheLandingPageWithTheDeviceInfo()
        {
            // The mark is taken before the phone starts, so the search below sees only this
            // launch's requests and not those of other tests sharing the site.
            var mark = Site.Shared.Mark;
            using var phone = new Phone();
            // First throws when no logged line matches, which fails the test if the landing
            // request never happened.
            var landing = Site.Shared.Since(mark, l => l.Contains("NavigateToMobileApp")).First(l => l.Contains("NavigateToMobileApp"));

            Assert.StartsWith("site: GET /Redirection/NavigateToMobileApp?appurl=", landing);
            // The request ends with an empty authorization token value.
            Assert.EndsWith(" AuthorizationToken=", landing);
            var device = AppUrl(landing);
            // DeviceId must equal the android_id file stored in the phone's own data directory.
            Assert.Equal(File.ReadAllText(Path.Combine(phone.DataDir, "android_id")), (string)device["DeviceId"]);
            Assert.Equal("Android", (string)device["DeviceType"]);
            Assert.Equal("2.1", (string)device["AppVersion"]);
            Assert.False(string.IsNullOrEmpty((string)device["CurrentTimeStamp"]));
            var screen = phone.Screen();
            Assert.Contains("web view " + Site.Shared.Url + "/Redirection/NavigateToMobileApp?appurl=", screen);
            Assert.DoesNotContain("splashscreen", screen);
        }

        [Fact]
        public void OfflineShowsTheOfflinePageAndTheCachedMenu()
        {
            string data;
            // Scoped so this phone is disposed before the second phone reuses its data directory.
            using (var phone = new Phone())
            {
                data = phone.DataDir;
                phone.Do("network off");
                var offline = phone.Screen();
                Assert.Contains("No Internet Connection", offline);
                Assert.DoesNotContain("web view", offline);

                var mark = Site.Shared.Mark;
                phone.Do("network on");
                Assert.Contains(Site.Shared.Since(mark, l => l.Contains("NavigateToMobileApp")), l => l.Contains("NavigateToMobileApp"));
                var online = phone.Screen();
                Assert.Contains("web view", online);
                Assert.DoesNotContain("No Internet Connection", online);
            }
            var before = Site.Shared.Mark;
            // Restarted with the network off on the same data, the menu label must still appear,
            // and no AppMenu request may show up in the log after the mark.
            using var again = new Phone("--network off", data);
            again.Do(Slide);
            Assert.Contains("label: PROMOTIONS", again.Screen());
            Assert.DoesNotContain(Site.Shared.Since(before), l => l.Contains("AppMenu"));
        }

        [Fact]
        public void BackGoesBackThenWarnsThenEndsTheApp()
        {
            using var phone = new Phone();
            phone.Do(Slide);
            phone.Do("tap MENU");
            phone.Do("tap DRINKS");
            Assert.Contains("web view " + Site.Shared.Url + "/Menu/Drinks", phone.Screen());

            // The first back returns to the landing page without a toast, the second shows the
            // warning, and the third ends the process.
            phone.Do("back");
            var screen = phone.Screen();
            Assert.Contains("/Redirection/NavigateToMobileApp", screen);
            Assert.DoesNotContain("toast", screen);
            phone.Do("back");
            Assert.Contains("toast: Another Back Press Will Close This App", phone.Screen());
            Assert.Contains("process ended", phone.Do("back"));
            Assert.True(phone.Ended);
        }

        [Fact]
        public void BackOnTheLoginPageWarnsEvenWithHistory()
        {
            using var phone = new Phone();
            phone.Do(Slide);
            phone.Do("tap Sign In");
            Assert.Contains("web view " + Site.Shared.Url + "/Login", phone.Screen());

            // On the login page, a single back shows the warning even though the landing page sits
            // behind it.
            phone.Do("back");
            Assert.Contains("toast: Another Back Press Will Close This App", phone.Screen());
            Assert.Contains("process ended", phone.Do("back"));
        }

        /// <summary>
        /// Subtracts three hours, in ticks, from every TimeDetails row, so the recorded sleep looks
        /// that much older.
        /// </summary>
        static void MoveSleepBack(Phone phone) =>
            Check.Db(phone).Execute("UPDATE TimeDetails SET TimeStamp = TimeStamp - ?", TimeSpan.FromHours(3).Ticks);

        [Fact]
        public void SessionTimesOutAfterALongSleep()
        {
            string data;
            using (var phone = new Phone())
            {
                data = phone.DataDir;
                phone.Do("home");
                phone.Do("return");
                Assert.Contains("/Redirection/NavigateToMobileApp", phone.Screen());

                phone.Do("home");
                // After two home presses exactly one TimeDetails row is expected.
                phone.Do("home");
                Assert.Single(Check.Db(phone).Query<DAL.Tables.TimeDetails>("SELECT * FROM TimeDetails"));
                MoveSleepBack(phone);
                phone.Do("return");
                // After the shifted sleep, returning opens the bare site URL instead of the
                // landing redirect.
                Assert.EndsWith("web view " + Site.Shared.Url, phone.Screen());
                phone.Do("home");
                MoveSleepBack(phone);
            }
            // Restarting with no arguments after the second shift also lands on the bare site URL.
            using var again = new Phone("", data);
            Assert.EndsWith("web view " + Site.Shared.Url, again.Screen());
        }
    }
}
