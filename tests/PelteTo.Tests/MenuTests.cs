/*
 * Checks the slide-out menu through the device's screen dump: how it is built from the site's menu
 * data and stored in SQLite, how categories expand, and where taps lead. Screen lines name each
 * element, such as "label:" or "image:", with two-space indents, so the asserts match runs of
 * lines that sit next to each other. Taps are sent by an element's name or text.
 */
using System.Linq;
using Xunit;
using static PelteTo.Tests.Check;

namespace PelteTo.Tests
{
    public class MenuTests
    {
        /// <summary>
        /// The page message that opens the menu; its value is the string "true".
        /// </summary>
        static readonly string Slide = Page("isHamburgerSliderClick", "true");

        [Fact]
        public void MenuIsBuiltStoredAndSlidesInAndOut()
        {
            using var phone = new Phone();
            phone.Do(Slide);
            var menu = phone.Screen();
            // With no unread count, NOTIFICATIONS is expected to carry the about_tormenex image,
            // and DINE IN is expected not to be shown.
            Assert.Contains("label: NOTIFICATIONS\n  image: about_tormenex", menu);
            Assert.DoesNotContain("DINE IN", menu);
            // Tapping the dark background is expected to close the menu.
            phone.Do("tap blackbg");
            Assert.DoesNotContain("label: MENU", phone.Screen());

            // Empties the stored items directly in the database to check that the menu is rebuilt
            // from the site, and that it still leaves exactly one row holding the full menu.
            Db(phone).Execute("UPDATE MenuList SET MenuItems = ?", "[]");
            // An unread count switches the NOTIFICATIONS image to a bell and adds the count as a
            // label.
            phone.Do(Page("unreadNotificationCount", "3"));
            phone.Do(Slide);
            Assert.Contains("label: NOTIFICATIONS\n  image: bell\n  label: 3", phone.Screen());
            var stored = Db(phone).Query<DAL.Tables.MenuList>("SELECT * FROM MenuList");
            Assert.Single(stored);
            Assert.Contains("Reserve a Table", stored[0].MenuItems);
        }

        [Fact]
        public void HeaderMenuIconOpensTheMenuOnlyWhenOfflineAndSignedIn()
        {
            using var phone = new Phone();
            // Offline and signed out, the header icon must not open the menu; after a sign-in name
            // arrives it does.
            phone.Do("network off");
            phone.Do("tap menuicon");
            Assert.DoesNotContain("label: MENU", phone.Screen());

            phone.Do(Page("signInName", "Ann"));
            phone.Do("tap menuicon");
            Assert.Contains("label: MENU", phone.Screen());
        }

        [Fact]
        public void CategoriesExpandOneAtATimeAndLeavesNavigate()
        {
            using var phone = new Phone();
            phone.Do(Slide);
            phone.Do("tap MENU");
            // An expanded category shows an up arrow followed by its first child.
            Assert.Contains("label: MENU\n  image: arrowup.png\n  label: BURGERS", phone.Screen());
            // Opening a second category collapses the first one back to a down arrow; tapping the
            // open one again closes it.
            phone.Do("tap PROMOTIONS");
            var screen = phone.Screen();
            Assert.Contains("label: MENU\n  image: arrowdown.png\n  image: papericon", screen);
            Assert.Contains("label: PROMOTIONS\n  image: arrowup.png\n  label: DEALS", screen);
            phone.Do("tap PROMOTIONS");
            Assert.DoesNotContain("DEALS", phone.Screen());

            phone.Do("tap MENU");
            phone.Do("tap BURGERS");
            // Sub-categories use their own arrow image and list their leaves beneath.
            Assert.Contains("label: BURGERS\n  image: arrowsubmenuup.png\n  label: ZINGER\n  label: CLASSIC", phone.Screen());
            phone.Do("tap CLASSIC");
            screen = phone.Screen();
            // A leaf opens its site page. The site puts its own address into the menu data, so the
            // links point back at it.
            Assert.EndsWith("web view " + Site.Shared.Url + "/Menu/Burgers/Classic", screen);

            phone.Do(Slide);
            phone.Do("tap TRACK ORDER");
            // Navigating is expected to close the menu, so it is slid open again before the next
            // tap.
            Assert.EndsWith("web view " + Site.Shared.Url + "/TrackOrder", phone.Screen());
        }

        [Fact]
        public void SignInLabelAndLogoNavigate()
        {
            using var phone = new Phone();
            phone.Do(Slide);
            // Signed out, the label reads Sign In and leads to /Login; once a name is set it shows
            // the name and leads to /MyAccount.
            phone.Do("tap Sign In");
            Assert.EndsWith("web view " + Site.Shared.Url + "/Login", phone.Screen());
            phone.Do(Page("signInName", "Ann"));
            phone.Do(Slide);
            phone.Do("tap Ann");
            Assert.EndsWith("web view " + Site.Shared.Url + "/MyAccount", phone.Screen());
            phone.Do(Slide);
            phone.Do("tap logo");
            Assert.EndsWith("web view " + Site.Shared.Url, phone.Screen());
        }

        [Fact]
        public void HeaderLogoAndCouponNavigate()
        {
            using var phone = new Phone();
            // Taps made offline are expected to take effect once the network is back on.
            phone.Do("network off");
            phone.Do("tap coupon");
            phone.Do("network on");
            Assert.EndsWith("web view " + Site.Shared.Url + "/Coupon", phone.Screen());
            phone.Do("network off");
            phone.Do("tap logo");
            phone.Do("network on");
            Assert.EndsWith("web view " + Site.Shared.Url, phone.Screen());
        }

        [Fact]
        public void SignInIsStoredAndItsTokenSent()
        {
            string data;
            using (var phone = new Phone())
            {
                data = phone.DataDir;
                phone.Do(Page("signInName", "Ann"));
                phone.Do(Page("AuthSignature", "tok123"));
                phone.Do(Slide);
                Assert.Contains("label: Ann", phone.Screen());
                var user = Db(phone).Query<Models.UserData>("SELECT * FROM UserData").Single();
                // Name and token are stored together in a single UserData row.
                Assert.Equal(("Ann", "tok123"), (user.Name, user.AuthToken));

                var mark = Site.Shared.Mark;
                phone.Do("push title=Deal body=Half pn_type=2 returnURL=/Deals multicast_id=9");
                phone.Do("notification 1");
                // The notification page request must carry the stored token in its header;
                // EndsWith works because a GET has no body printed after it.
                Assert.Contains(Site.Shared.Since(mark, l => l.Contains("/Notification?")), l => l.Contains("/Notification?") && l.EndsWith("AuthorizationToken=tok123"));
            }
            var before = Site.Shared.Mark;
            // A new process on the same folder reads the token back, and its start-up request is
            // expected to send it.
            using var again = new Phone("", data);
            Assert.Contains(Site.Shared.Since(before, l => l.Contains("NavigateToMobileApp")), l => l.Contains("NavigateToMobileApp") && l.EndsWith("AuthorizationToken=tok123"));
            // The anonymous marker must not replace the stored name, so the label still reads Ann.
            again.Do(Page("signInName", Constants.AnonymousUserCheck));
            again.Do(Slide);
            Assert.Contains("label: Ann", again.Screen());
        }

        [Fact]
        public void SignOutClearsTheUserAndCookies()
        {
            using var phone = new Phone();
            phone.Do(Page("signInName", "Ann"));
            phone.Do(Page("AuthSignature", "tok123"));
            phone.Do(Slide);
            var mark = Site.Shared.Mark;
            // Sign-out is expected to clear cookies, send a GET to AppSignOut whose appurl decodes
            // to JSON with DeviceType Android, and empty UserData.
            var output = phone.Do("tap SIGN OUT");

            Assert.Contains("cookies: all removed", output);
            var signOut = Site.Shared.Since(mark, l => l.Contains("AppSignOut")).Single(l => l.Contains("AppSignOut"));
            Assert.Contains("GET /LoginState/AppSignOut/?appurl=", signOut);
            Assert.Equal("Android", (string)AppUrl(signOut)["DeviceType"]);
            Assert.Empty(Db(phone).Query<Models.UserData>("SELECT * FROM UserData"));
            phone.Do(Page("signInName", Constants.AnonymousUserCheck));
            phone.Do(Slide);
            Assert.Contains("label: Sign In", phone.Screen());
        }
    }
}
