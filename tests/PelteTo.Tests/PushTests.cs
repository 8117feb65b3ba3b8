/*
 * Checks push messaging end to end through the device's text commands: registration tokens posted
 * to the site, messages shown in the tray, and notification or deep-link openings that load the
 * site's /Notification page. The commands "push", "notification N", "token" and "open" stand for
 * events from outside the app, and the asserts read both the device's screen and the requests the
 * site printed. Some tests reopen the data folder with another locale to check the device info
 * sent along.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;
using static PelteTo.Tests.Check;

namespace PelteTo.Tests
{
    public class PushTests
    {
        /// <summary>
        /// A push command made of key=value pairs; a value may contain spaces, as body does.
        /// </summary>
        const string Deal = "push title=Deal body=Half price pn_type=2 returnURL=/Deals multicast_id=9";

        [Fact]
        public void NewTokenIsSentToTheSite()
        {
            using var phone = new Phone();
            var mark = Site.Shared.Mark;
            phone.Do("token abc");
            var post = Site.Shared.Since(mark, l => l.Contains("SetFirebaseRegistrationId")).Single(l => l.Contains("SetFirebaseRegistrationId"));

            // The site prints the body after "body="; it is a JSON string holding Base64 of the
            // request JSON, so it is unwrapped twice.
            var body = post.Substring(post.IndexOf("body=") + 5);
            var request = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(JToken.Parse(body).ToString())));
            // The device id sent must be the one stored in the android_id file in the phone's data
            // folder.
            Assert.Equal(File.ReadAllText(Path.Combine(phone.DataDir, "android_id")), (string)request["mobileDeviceId"]);
            Assert.Equal("abc", (string)request["firebaseRegistrationId"]);
        }

        [Fact]
        public void MessagesShowInTheTrayWithTheirPictures()
        {
            using var phone = new Phone();
            Assert.Contains("notification: Deal", phone.Do(Deal));
            // Both image addresses hit the site's /images/ route, which serves the same picture,
            // so both show the same byte count.
            phone.Do("push title=Feast body=Two for one img_url=" + Site.Shared.Url + "/images/small.png img_large_url=" + Site.Shared.Url + "/images/large.png");
            var screen = phone.Screen();

            // The trailing newline shows that a plain message has no large icon or banner part.
            Assert.Contains("tray 1: Deal | Half price | style big text | icon @drawable/icon | channel com.RenvanixOrderServ.KFCSGPDroid\n", screen);
            Assert.Contains("tray 2: Feast | Two for one | style custom | icon @drawable/icon | channel com.RenvanixOrderServ.KFCSGPDroid | large icon image of 70 bytes"
                + " | banner TextView title: Feast; ImageView imageBanner: image of 70 bytes; TextView titleid: Feast; TextView contentid: Two for one", screen);

            phone.Do("push title=Night body=Late snacks");
            Assert.EndsWith("tray 3: Night | Late snacks | style big text | icon @drawable/icon | channel com.RenvanixOrderServ.KFCSGPDroid", phone.Screen());
            var mark = Site.Shared.Mark;
            phone.Do("notification 3");
            // A push without pn_type, returnURL and multicast_id is expected to send pn_type=0 and
            // empty values; the space after multicast_id= comes before the header in the printed
            // line.
            Assert.Contains(Site.Shared.Since(mark, l => l.Contains("/Notification?")), l => l.Contains("/Notification?") && l.Contains("&pn_type=0&returnURL=&multicast_id= "));
        }

        [Fact]
        public void OpeningANotificationShowsItsPageRunningOrNot()
        {
            string data;
            using (var phone = new Phone())
            {
                data = phone.DataDir;
                phone.Do(Deal);
                var mark = Site.Shared.Mark;
                phone.Do("notification 1");
                var page = Site.Shared.Since(mark, l => l.Contains("/Notification?")).Single(l => l.Contains("/Notification?"));
                // returnURL arrives percent-encoded, and no one is signed in, so the token header
                // is empty.
                Assert.Matches(@"GET /Notification\?appurl=[^&]+&pn_type=2&returnURL=%2FDeals&multicast_id=9 AuthorizationToken=$", page);
                // Opening a notification is expected to remove it from the tray.
                Assert.DoesNotContain("tray 1", phone.Screen());

                // This returnURL has its own query; three backs are expected to end the process.
                phone.Do(Deal.Replace("/Deals", "/Deals?day=Mon&size=L"));
                phone.Do("back");
                phone.Do("back");
                Assert.Contains("process ended", phone.Do("back"));
            }
            var before = Site.Shared.Mark;
            // Started in a Persian locale: the device info's time is still now.
            using var again = new Phone("--notification 1", data, locale: "fa_IR.UTF-8");
            Assert.Contains("analytics: OpenNotification {Id=1}", again.Started);
            var opened = Site.Shared.Since(before, l => l.Contains("/Notification?")).First(l => l.Contains("/Notification?"));
            var query = Query(opened);
            // Query decodes the values, so the nested day and size must come back inside
            // returnURL, not as parameters of their own.
            Assert.Equal(("2", "/Deals?day=Mon&size=L", "9"), (query["pn_type"], query["returnURL"], query["multicast_id"]));
            // The time stamp is read in the Persian culture and must fall within the last five
            // minutes.
            var sent = DateTime.Parse((string)AppUrl(opened)["CurrentTimeStamp"], new CultureInfo("fa-IR"));
            Assert.InRange(sent, DateTime.Now.AddMinutes(-5), DateTime.Now);
            Assert.Contains("web view " + Site.Shared.Url + "/Notification?", again.Screen());
        }

        [Fact]
        public void DeepLinksOpenTheirPage()
        {
            using (var phone = new Phone())
            {
                phone.Do("open tormenex-sg://promo/Deals");
                // A custom-scheme link is expected to be loaded into the web view just as it was
                // given.
                Assert.EndsWith("web view tormenex-sg://promo/Deals", phone.Screen());
            }
            var mark = Site.Shared.Mark;
            // A Dzongkha time gives '+' in the Base64 device info, which must reach the site as sent.
            using var linked = new Phone("--uri https://tormenex.page.link/?pn_type=3&returnURL=/Menu --extra com.google.firebase.dynamiclinks.DYNAMIC_LINK_DATA=1", locale: "dz_BT.UTF-8");
            Assert.Contains("Link is....https://tormenex.page.link/?pn_type=3&returnURL=/Menu", linked.Started);
            var page = Site.Shared.Since(mark, l => l.Contains("/Notification?")).First(l => l.Contains("/Notification?"));
            // pn_type and returnURL are expected to be copied from the link without encoding.
            Assert.Contains("&pn_type=3&returnURL=/Menu ", page);
            // Query turns a bare '+' into a space, so this Base64 decoding succeeds only if the
            // '+' reached the site escaped.
            Assert.Equal("Android", (string)AppUrl(page)["DeviceType"]);
        }
    }
}
