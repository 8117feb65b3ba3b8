/*
 * Checks sign-in and permission prompts. Facebook sign-in is driven through device commands, and
 * the tests read the profile the app posts to the site. Other tests start phones with permissions,
 * GPS, notifications or SDK level set by options and read the prompts printed at start-up. One
 * test calls the app's web chrome client in process to see which origins are allowed the location.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static PelteTo.Tests.Check;

namespace PelteTo.Tests
{
    public class SignInTests
    {
        [Fact]
        public void FacebookSignInPostsTheProfile()
        {
            using var phone = new Phone();
            // The page message's value is the return address that the posted profile must carry.
            var asked = phone.Do(Page("signInWithFB", "/Checkout"));
            Assert.Contains("facebook: sign-in asked for email, public_profile", asked);
            var mark = Site.Shared.Mark;
            phone.Do("fb-login id=42 email=ann@mail.example first_name=Ann last_name=Lee");
            var post = Site.Shared.Since(mark, l => l.Contains("AppSignInWithFacebook")).Single(l => l.Contains("AppSignInWithFacebook"));

            // The printed body is the profile JSON itself, with a token prefixed "fb-".
            var profile = JObject.Parse(post.Substring(post.IndexOf("body=") + 5));
            Assert.StartsWith("fb-", (string)profile["AuthToken"]);
            Assert.Equal(("42", "Ann", "Lee", "ann@mail.example", "/Checkout"),
                ((string)profile["Id"], (string)profile["FirstName"], (string)profile["LastName"], (string)profile["Email"], (string)profile["ReturnUrl"]));

            phone.Do(Page("signInWithFB", "/Checkout"));
            mark = Site.Shared.Mark;
            phone.Do("fb-cancel");
            // Since with no predicate returns at once, so this sees only what the site had printed
            // by then.
            Assert.DoesNotContain(Site.Shared.Since(mark), l => l.Contains("AppSignInWithFacebook"));

            // A new sign-in must use the latest return address, /Cart, not the earlier /Checkout.
            phone.Do(Page("signInWithFB", "/Cart"));
            mark = Site.Shared.Mark;
            phone.Do("fb-login id=42 email=ann@mail.example first_name=Ann last_name=Lee");
            post = Site.Shared.Since(mark, l => l.Contains("AppSignInWithFacebook")).Single(l => l.Contains("AppSignInWithFacebook"));
            Assert.Equal("/Cart", (string)JObject.Parse(post.Substring(post.IndexOf("body=") + 5))["ReturnUrl"]);
        }

        [Fact]
        public void LocationIsAskedForWhenNotGrantedAndRefusalPointsToSettings()
        {
            using (var granted = new Phone())
                Assert.DoesNotContain(granted.Started, l => l.StartsWith("prompt:"));

            using var phone = new Phone("--deny location");
            // With location denied, two requests are expected at start-up: the runtime request for
            // both permissions and a Location request.
            Assert.Contains("prompt: permission request android.permission.ACCESS_COARSE_LOCATION, android.permission.ACCESS_FINE_LOCATION", phone.Started);
            Assert.Contains("prompt: permission request Location", phone.Started);
            phone.Do("answer deny");
            var refused = phone.Do("answer deny");
            // After the second denial an alert is expected to point to Settings; accepting it
            // opens the app's details settings.
            Assert.Contains(refused, l => l.StartsWith("prompt: alert \"Location Permission\"") && l.EndsWith("[Settings] [Maybe Later]"));
            Assert.Contains(phone.Do("answer accept"), l => l.StartsWith("opened: android.settings.APPLICATION_DETAILS_SETTINGS"));
        }

        /// <summary>
        /// Records each origin that the client allows; refusals are ignored.
        /// </summary>
        class Answers : Android.Webkit.GeolocationPermissions.ICallback
        {
            public readonly System.Collections.Generic.List<string> Allowed = new System.Collections.Generic.List<string>();
            public void Invoke(string origin, bool allow, bool retain) { if (allow) Allowed.Add(origin); }
        }

        [Fact]
        public void OnlyTheSitesOwnPagesGetTheLocation()
        {
            var answers = new Answers();
            var client = new Droid.CustomRenderer.ChromeClient();
            client.OnGeolocationPermissionsShowPrompt(Constants.LandingPageUrl + "/", answers);
            client.OnGeolocationPermissionsShowPrompt("https://ads.example/", answers);
            // Only the site's landing page origin may be allowed; the other origin must not
            // appear.
            Assert.Equal(new[] { Constants.LandingPageUrl + "/" }, answers.Allowed);
        }

        [Fact]
        public void GpsOffAsksToOpenLocationSettings()
        {
            using var phone = new Phone("--gps off");
            // With GPS off, an alert is expected at start-up; accepting it opens the location
            // source settings.
            Assert.Contains("prompt: alert \"Location\": Allow TORMENEX Singapore to access your location? [Allow] [Deny]", phone.Started);
            Assert.Contains("opened: android.settings.LOCATION_SOURCE_SETTINGS", phone.Do("answer accept"));
        }

        [Fact]
        public void NotificationPermissionIsAskedForFromApi33Only()
        {
            // At SDK 32 the notification permission is not requested; at the default level it is.
            using (var old = new Phone("--notifications off --sdk 32"))
                Assert.DoesNotContain(old.Started, l => l.Contains("POST_NOTIFICATIONS"));
            using var phone = new Phone("--notifications off");
            Assert.Contains("prompt: permission request android.permission.POST_NOTIFICATIONS", phone.Started);
        }

        [Fact]
        public void TurningNotificationsOffIsLogged()
        {
            // Expected on a first start with notifications off and on each later change from on to
            // off, but not on a repeated off start on the same folder, nor on a fresh folder
            // started with them on.
            const string Unsubscribed = "analytics: Unsubscribed Notification {}";
            string data;
            using (var first = new Phone("--notifications off")) { data = first.DataDir; Assert.Contains(Unsubscribed, first.Started); }
            using (var still = new Phone("--notifications off", data)) Assert.DoesNotContain(Unsubscribed, still.Started);
            using (var on = new Phone("--notifications on", data)) Assert.DoesNotContain(Unsubscribed, on.Started);
            using (var off = new Phone("--notifications off", data)) Assert.Contains(Unsubscribed, off.Started);
            using (var fresh = new Phone("--notifications on")) Assert.DoesNotContain(Unsubscribed, fresh.Started);
        }
    }
}
