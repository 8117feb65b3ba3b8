/*
 * Drives a device process with page messages and checks what the app hands on to other apps and
 * services: links it opens, payment apps, analytics and app events, the rating prompt and calendar
 * entries. Each test starts a Phone, sends messages built by Check.Page, and asserts on the lines
 * the device prints until it is idle again. Some tests also write the phone's data folder, or
 * reopen it with a second Phone, to set up state across runs.
 */
using System;
using System.Globalization;
using System.IO;
using Xunit;
using static PelteTo.Tests.Check;

namespace PelteTo.Tests
{
    public class HandOffTests
    {
        /// <summary>
        /// Builds the "Purchase" page message from fixed order values, all strings as the page
        /// sends them; only the currency can be changed, so a test can send a code that is not
        /// valid.
        /// </summary>
        static string Purchase(string currency = "SGD") => Page("Purchase", Json(new
        {
            purchaseAmount = "12.5", currency, content_ids = "A1", content_name = "Zinger", content_type = "product", numItems = "2", paymentInfoAvailable = "1",
        }));

        [Fact]
        public void LinksMailAndPhoneOpenInOtherApps()
        {
            using var phone = new Phone();
            Assert.Contains("opened: mailto:ann@mail.example (com.android.email)", phone.Do(Page("MailToLinkClick", "mailto:ann@mail.example")));
            Assert.Contains("opened: https://www.restaurant-shop.example/terms (browser)", phone.Do(Page("OpenNewTab", "https://www.restaurant-shop.example/terms")));
            // An ftp address is expected to open nothing at all, so no line may start with
            // "opened".
            Assert.DoesNotContain(phone.Do(Page("OpenNewTab", "ftp://files.example/menu")), l => l.StartsWith("opened"));
            Assert.Contains("opened: http://www.restaurant-shop.example/menu.pdf (browser)", phone.Do(Page("Openpdf", "http://www.restaurant-shop.example/menu.pdf")));
            // A bare file name is not opened; only the absolute http address above reaches the
            // browser.
            Assert.DoesNotContain(phone.Do(Page("Openpdf", "menu.pdf")), l => l.StartsWith("opened"));
            // The spaces and the dash are expected to be dropped from the number before it is
            // prefixed with tel: for the dialer.
            Assert.Contains("opened: tel:+6561234567 (com.android.dialer)", phone.Do(Page("isPhoneNoClick", "+65 6123-4567")));
        }

        [Fact]
        public void PaymentAppsOpenWhenInstalled()
        {
            // Only the packages listed after --installed count as present on this phone.
            using var phone = new Phone("--installed com.nets.netspay,com.dbs.dbspaylah");
            Assert.Contains("opened: netspay://payment/?source=com.nets.netspay&urlscheme=tormenex-sg&qrdata=Q1 (com.nets.netspay)", phone.Do(Page("QRData", "Q1")));
            Assert.Contains("opened: dbspaylah://com.dbs.paylah/?txnrefId=T1 (com.dbs.dbspaylah)", phone.Do(Page("txnrefId", "T1")));
            // The value true opens the payment app's address with no transaction reference in it.
            Assert.Contains("opened: dbspaylah://com.dbs.paylah/ (com.dbs.dbspaylah)", phone.Do(Page("ExpressCheckoutPaylah", true)));
        }

        [Fact]
        public void MissingPaymentAppAsksForItThenShowsThePaymentPage()
        {
            // Only the store app is installed, so neither payment app is found and an install
            // alert is expected instead.
            using var phone = new Phone("--installed com.android.vending");
            Assert.Contains(phone.Do(Page("txnrefId", "T1")), l => l.StartsWith("prompt: alert \"App Installation Needed\": Please install DBS PayLah!"));
            // Accepting the alert is expected to leave the web view on the site's checkout page
            // with b=pay.
            phone.Do("answer accept");
            Assert.EndsWith("web view " + Site.Shared.Url + "/Checkout?b=pay", phone.Screen());

            Assert.Contains(phone.Do(Page("QRData", "Q1")), l => l.StartsWith("prompt: alert \"App Installation Needed\": Please install NetsPay"));
        }

        [Fact]
        public void EventsAreLoggedWithTheValuesThePageSent()
        {
            using var phone = new Phone();
            Assert.Contains("analytics: TrackOrderPlaced {Id=O1}", phone.Do(Page("OrderId", "O1")));
            // The purchase event carries the amount and currency beside the event name, and the
            // page's content fields renamed to fb_ keys.
            Assert.Contains("app event: purchase 12.5 SGD {fb_content=Zinger, fb_content_id=A1, fb_content_type=product, fb_num_items=2, fb_payment_info_available=1}",
                phone.Do(Purchase()));
            // A first purchase also raises the rating dialog, as the rating test shows, so it is
            // dismissed before the next message.
            phone.Do("dialog Remind me Later");
            Assert.Contains("app event: fb_mobile_complete_registration {fb_registration_method=email}", phone.Do(Page("Complete_Registration", "email")));
            var item = new { contentData = "Zinger", contentId = "A1", contentType = "product", currency = "SGD", Price = "6.5" };
            // Unlike purchase, add_to_cart and view_content carry the price as the value and the
            // currency as the fb_currency parameter.
            Assert.Contains("app event: fb_mobile_add_to_cart 6.5 {fb_content=Zinger, fb_content_id=A1, fb_content_type=product, fb_currency=SGD}", phone.Do(Page("add_to_cart", Json(item))));
            Assert.Contains("app event: fb_mobile_content_view 6.5 {fb_content=Zinger, fb_content_id=A1, fb_content_type=product, fb_currency=SGD}", phone.Do(Page("view_content", Json(item))));
            var checkout = new { contentData = "Zinger", contentId = "A1", contentType = "product", numItems = "2", paymentInfoAvailable = "1", currency = "SGD", totalPrice = "13" };
            Assert.Contains("app event: fb_mobile_initiated_checkout 13 {fb_content=Zinger, fb_content_id=A1, fb_content_type=product, fb_num_items=2, fb_payment_info_available=1, fb_currency=SGD}",
                phone.Do(Page("Initiate_Checkout", Json(checkout))));
        }

        [Fact]
        public void UnknownCurrencyIsLoggedAndTheAppGoesOn()
        {
            using var phone = new Phone();
            // XYZ is not an ISO 4217 code, so the purchase is expected to be reported as an
            // exception rather than logged as an event.
            Assert.Contains("crashlytics exception: IllegalArgumentException: Unsupported ISO 4217 currency code: XYZ", phone.Do(Purchase("XYZ")));
            // The app must stay on the web view; the rating dialog that a first purchase otherwise
            // brings is not expected here.
            var screen = phone.Screen();
            Assert.Contains("web view", screen);
            Assert.DoesNotContain("dialog", screen);
        }

        /// <summary>
        /// Overwrites the phone's stored preferences with an order count and a first launch date
        /// written in en-US form, so a test can put the app into a chosen state mid-run.
        /// </summary>
        static void SetPreferences(Phone phone, int order, DateTime firstLaunch) =>
            File.WriteAllText(Path.Combine(phone.DataDir, "shared_prefs.json"),
                Json(new { First_App_Order = order, FirstLaunchDate = firstLaunch.ToString(new CultureInfo("en-US")) }));

        [Fact]
        public void RatingPromptComesFirstThenEveryThirdOrAfterHalfAYear()
        {
            // The data folder is kept so that a second Phone can reopen it and keep the stored
            // order count.
            string data;
            using (var phone = new Phone())
            {
                data = phone.DataDir;
                // First purchase: the rating dialog is expected, with no stars set and a Remind me
                // Later button.
                phone.Do(Purchase());
                Assert.Contains("RatingBar ratingBar: 0 of 5 stars [Remind me Later]", phone.Screen());
                // Rating 4 opens the store listing and closes the dialog; purchases two and three
                // bring no dialog.
                Assert.Contains("opened: market://details?id=com.fennonex.tormenex (com.android.vending)", phone.Do("rate 4"));
                Assert.DoesNotContain("dialog", phone.Screen());
                phone.Do(Purchase());
                phone.Do(Purchase());
                Assert.DoesNotContain("dialog", phone.Screen());
            }
            // Same data folder in a new process, so the count carries over: this fourth purchase
            // brings the dialog again, and the fifth does not.
            using (var again = new Phone("", data))
            {
                again.Do(Purchase());
                Assert.Contains("dialog:", again.Screen());
                again.Do("dialog Remind me Later");
                Assert.DoesNotContain("dialog", again.Screen());
                again.Do(Purchase());
                Assert.DoesNotContain("dialog", again.Screen());

                // With the first launch moved back 181 days, just past half a year, the next
                // purchase is expected to prompt even though it is not a third-order point.
                SetPreferences(again, 5, DateTime.Now.AddDays(-181));
                again.Do(Purchase());
                Assert.Contains("dialog:", again.Screen());
            }
        }

        [Fact]
        public void EventsGoToTheFirstEditableCalendar()
        {
            // The times carry no offset.
            var value = new { title = "Tasting", description = "Five courses", address = "1 Orchard Rd", startDate = "2027-01-05T10:00:00", endDate = "2027-01-05T12:30:00" };
            // TZ is set to Asia/Singapore for this device process.
            using (var phone = new Phone("", null, "Asia/Singapore"))
            {
                var output = phone.Do(Page("addEventToPrimaryCalendar", value));
                // The times are expected to be read as UTC and shown in Singapore time, UTC+8:
                // 10:00 becomes 18:00 and 12:30 becomes 20:30. Personal is the calendar picked.
                Assert.Contains("calendar: added \"Tasting\" to Personal, 2027-01-05 18:00 to 2027-01-05 20:30 local, at 1 Orchard Rd: Five courses, 1 reminder(s)", output);
                Assert.Contains("prompt: alert \"Event Added\": Event has been added to device calendar [OK]", output);
            }
            // With read-only calendars there is nothing editable, so an alert is expected and no
            // calendar line may be printed.
            using var readOnly = new Phone("--calendars read-only");
            var refused = readOnly.Do(Page("addEventToPrimaryCalendar", value));
            Assert.Contains("prompt: alert \"Failed\": Editable Calendar not found in the device [OK]", refused);
            Assert.DoesNotContain(refused, l => l.StartsWith("calendar:"));
        }
    }
}
