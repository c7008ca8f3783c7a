/*
 * Checks the main menu and the pages it reaches after login, reading the screen text that
 * Host.Show returns for labels, alerts, choices and outward actions such as dial, open, share and
 * clipboard lines. Shop details on sInfo and the vellaNixCore dictionaries are static and outlive
 * a test, so Reset clears them both when a test is constructed and when it is disposed. Tests that
 * need such values set them before Login, so the main page reads them when it first appears. Top
 * names the page currently on top. ScanQr renders a real QR image with ZXing to feed the scanner.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using mivanor.Pages;
using Xunit;
using R = mivanor.AppResources.AppResources;
using V = vellaNixCore.vellaNixCore;

namespace mivanor.Tests
{
    /// <summary>The main menu, home, company pages, contacts, settings, QR scanner and back button,
    /// from the main page after a login. The subscription reply is refused, so where a job shows
    /// its values the test sets them as the reply would have.</summary>
    public class MenuTests : AppTest, IDisposable
    {
        /// <summary>
        /// Clearing at construction guards against values left by another test class touching the
        /// same statics.
        /// </summary>
        public MenuTests() => Reset();

        /// <summary>
        /// This hides AppTest.Dispose. Because the class lists IDisposable again, xUnit's call
        /// through the interface reaches this method, which clears the statics and then disposes
        /// the host.
        /// </summary>
        public new void Dispose()
        {
            Reset();
            base.Dispose();
        }

        static void Reset()
        {
            // Each chained assignment sets every field on the line to the empty string.
            sInfo.strMainCompanyName = sInfo.strMSServices = sInfo.strMSBizHours = sInfo.strMSEmail = "";
            sInfo.strMSHp1 = sInfo.strMSHp1Name = sInfo.strMSHp2 = sInfo.strMSHp2Name = "";
            sInfo.strCSWhatsApp = sInfo.strCSCareline = sInfo.strUrlAnd = sInfo.strUrlIos = "";
            V.dicComInfo.Clear();
            V.dicLicInfo.Clear();
            // "no" keeps the startup announcement from opening after login; the announcement test
            // turns it on itself.
            V.strLoadStartupNews = "no";
        }

        /// <summary>What a subscription reply would set for the shop, and the adverts.</summary>
        static void SetShopInfo()
        {
            sInfo.strMainCompanyName = "Sample Print Shop";
            sInfo.strMSServices = "Photo prints";
            sInfo.strMSBizHours = "9am to 6pm";
            sInfo.strMSEmail = "shop@mail.example";
            sInfo.strMSHp1 = "0311112222";
            sInfo.strMSHp1Name = "Office";
            sInfo.strMSHp2 = "0123334444";
            sInfo.strMSHp2Name = "Mobile";
            // The entry keyed M100005 supplies the name and the registration number shown as
            // (REG-1) on the home and company pages.
            V.dicComInfo["M100005"] = new Class.clsCompInfo { gId = "M100005", name = "Sample Print Shop", regNo = "REG-1" };
            // Adverts are loaded synchronously so the promo data is in place before any page
            // appears.
            DataPollingPage.GetInstance().trGetAdv().GetAwaiter().GetResult();
        }

        void OpenMenu(params string[] sections)
        {
            Host.Tap("menu");
            foreach (string section in sections)
                Host.Tap(section);
        }

        string Top => Host.TopPage.GetType().Name;

        [Fact]
        public void MenuSectionsToggleAndRowsOpenTheirPages()
        {
            Login();
            OpenMenu();
            // Every row starts collapsed, and each header tap toggles its section: one pass
            // expands all, a second collapses them. Rows in hidden never appear, even with every
            // section open.
            var headers = new[] { "trHomeLB", "trOrderingLB", "trPaymentLB", "trUserControlLB", "trCustomerServiceLB", "trDeveloperInfoLB" };
            var rows = new[] { "trAnnouncementLB", "trCompanyInfoLB", "trProductMenuLB", "trCartControlLB", "trOrderListingLB", "trOrderHistoryLB", "trCreditCardLB", "trQRScannerLB", "trShareLB", "trSettingLB", "trFeedbackLB", "trCarelineLB", "trAboutLB" };
            var hidden = new[] { "trNavigationLB", "trEwalletQRLB", "trNotificationLB" };
            Assert.DoesNotContain(rows.Concat(hidden), r => Host.Show().Contains(r));
            foreach (string header in headers)
                Host.Tap(header);
            var screen = Host.Show();
            Assert.All(rows, r => Assert.Contains(r, screen));
            Assert.All(hidden, r => Assert.DoesNotContain(r, screen));
            foreach (string header in headers)
                Host.Tap(header);
            Assert.DoesNotContain(rows, r => Host.Show().Contains(r));

            // Sections are opened again so each row can be tapped below.
            foreach (string header in headers)
                Host.Tap(header);
            // Each row must open its named page. Alerts raised on arrival are dismissed with their
            // last button, then Back must return to MainPageMaster, and no crash may be recorded
            // across the whole loop.
            foreach (var (row, page) in new[] { ("trCompanyInfoLB", "CompanyInfoPage"), ("trProductMenuLB", "ProductCategoryCollectionPage"),
                ("trCartControlLB", "MyCartPage"), ("trOrderListingLB", "MyOrderPage"), ("trOrderHistoryLB", "MyInvoicePage"),
                ("trCreditCardLB", "PaymentPage"), ("trQRScannerLB", "QrScannerPage"), ("trSettingLB", "SettingPage"), ("trAboutLB", "AboutPage") })
            {
                Host.Tap(row);
                Assert.Equal(page, Top);
                foreach (var alert in Host.Alerts)
                    Host.Answer(alert.Buttons.Last());
                Host.Back();
                Assert.Equal("MainPageMaster", Top);
            }
            Assert.Empty(Host.Crashes);
        }

        [Fact]
        public void HomeShowsShopInfoDialsChosenNumberAndMails()
        {
            SetShopInfo();
            Login();
            var screen = Host.Show();
            Assert.Matches(@"image: \(picture\)\s+label trCompanyNameLB: Sample Print Shop\s+label trCompanyRegLB: \(REG-1\)", screen);
            foreach (string text in new[] { "trServicesLB: Photo prints", "trBuinessHoursDesTV: 9am to 6pm", "trEmailLB: shop@mail.example",
                "trCall1TV: 0311112222", "trCall1NameTV: (Office)", "trCall2TV: 0123334444", "trCall2NameTV: (Mobile)" })
                Assert.Contains(text, screen);

            // Tapping a number offers both named numbers and Cancel; the number chosen, here the
            // second, is the one dialled, and tapping the email opens a mailto link.
            Host.Tap("trCall1TV");
            Assert.Contains("choose: " + R.MakeACall + " [Office] [Mobile] [" + R.Cancel + "]", Host.Show());
            Host.Answer("Mobile");
            Host.Tap("trEmailLB");
            var lines = Host.Lines;
            Assert.Contains("dial: 0123334444", lines);
            Assert.Contains("open: mailto:shop@mail.example", lines);
        }

        [Fact]
        public void AnnouncementShowsOnceAfterLoginFromMenuAndClosesOrSaysNotAvailable()
        {
            // With promos loaded and startup news set to yes, the announcement opens once after
            // login. After it is closed, returning home through the scanner's home icon must not
            // show it again.
            DataPollingPage.GetInstance().trGetAdv().GetAwaiter().GetResult();
            Assert.NotEmpty(V.dicPromo);
            V.strLoadStartupNews = "yes";
            Assert.Contains("trClosePopupIV", Login());
            Host.Tap("trClosePopupIV");
            Assert.DoesNotContain("trAdvIV", Host.Show());
            OpenMenu("trUserControlLB");
            Host.Tap("trQRScannerLB");
            Host.Tap("ic_home");
            Assert.Equal("MainPageDetail", Top);
            Assert.DoesNotContain("trAdvIV", Host.Show());

            // The menu row reopens it on the main page.
            OpenMenu("trHomeLB");
            Host.Tap("trAnnouncementLB");
            Assert.Equal("MainPageDetail", Top);
            Assert.Contains("trAdvIV", Host.Show());
            Host.Tap("trClosePopupIV");

            // With no promos, the row shows a Not available toast and no advert.
            V.dicPromo.Clear();
            OpenMenu();
            Host.Tap("trAnnouncementLB");
            var screen = Host.Show();
            Assert.DoesNotContain("trAdvIV", screen);
            Assert.EndsWith("toast: Not available", screen);
        }

        [Fact]
        public void CompanyInfoShowsShopInfoDialsAndMails()
        {
            SetShopInfo();
            Login();
            OpenMenu("trHomeLB");
            Host.Tap("trCompanyInfoLB");
            var screen = Host.Show();
            Assert.StartsWith("== Sample Print Shop [CompanyInfoPage] ==", screen);
            Assert.Matches(@"image: \(picture\)\s+label trCompanyNameLB: Sample Print Shop\s+label trCompanyRegLB: \(REG-1\)", screen);
            Assert.Contains("trServicesLB: Photo prints", screen);
            Assert.Contains("trBuinessHoursDesTV: 9am to 6pm", screen);

            Host.Tap("trCall1TV");
            Host.Answer("Office");
            Host.Tap("trEmailLB");
            // Choosing Office dials the first number; the mail line follows right after it on
            // screen.
            Assert.EndsWith("dial: 0311112222" + Environment.NewLine + "open: mailto:shop@mail.example", Host.Show());
        }

        [Fact]
        public void CompanyNavigationListsEntryAndOffersCallAndMaps()
        {
            // No login is needed; the page shows one default entry. The map links have nothing
            // either side of the comma, so the entry carries no coordinates.
            var screen = Host.Show(new CompanyNavigationPage());
            Assert.Contains("[0] (picture) | Your Company Name | (Reg No) |", screen);
            foreach (var (choice, line) in new[] { (R.MakeACall, "dial: +604-1111 0000"),
                (R.NavigateWithGoogleMaps, "open: http://maps.google.com/?daddr=,"), (R.NavigateWithWaze, "open: https://waze.com/ul?ll=,&navigate=yes") })
            {
                Host.Pick("trMerchantListView", 0);
                Assert.Contains("choose: " + R.NavigationOptions, Host.Show());
                Host.Answer(choice);
                Assert.EndsWith(line, Host.Show());
            }
        }

        [Fact]
        public void ShareFeedbackAndCarelineUseReplyValuesOrSayNotAvailable()
        {
            sInfo.strCSWhatsApp = "60123456789";
            sInfo.strCSCareline = "0398765432";
            sInfo.strUrlAnd = "http://and.example/app";
            sInfo.strUrlIos = "http://ios.example/app";
            // The licence entry's urlMsg is the message that opens the share text.
            V.dicLicInfo["M100005"] = new Class.clsLicInfo { name = "M100005", urlMsg = "Print with us" };
            Login();
            OpenMenu("trUserControlLB", "trCustomerServiceLB");
            Host.Tap("trShareLB");
            // The share text is the message, then each platform name on its own line followed by
            // its store URL, with blank lines between.
            Assert.EndsWith("share: Share Print with us\n\n" + R.Android + "\nhttp://and.example/app\n\n" + R.iOS + "\nhttp://ios.example/app", Host.Show());
            Host.Tap("trFeedbackLB");
            Host.Answer("Yes");
            // The WhatsApp number gets a leading + and an empty text parameter.
            Assert.EndsWith("open: https://api.whatsapp.com/send?phone=+60123456789&text=", Host.Show());
            Host.Tap("trCarelineLB");
            Host.Answer("Yes");
            Assert.EndsWith("dial: 0398765432", Host.Show());

            // With both numbers cleared, each row toasts Not available and raises no confirmation
            // alert.
            sInfo.strCSWhatsApp = sInfo.strCSCareline = "";
            Host.Tap("trFeedbackLB");
            Host.Tap("trCarelineLB");
            var screen = Host.Show();
            Assert.Empty(Host.Alerts);
            Assert.EndsWith("toast: Not available" + Environment.NewLine + "toast: Not available", screen);
        }

        [Fact]
        public void AboutRowsCallMailAndOpenLinks()
        {
            Login();
            OpenMenu("trDeveloperInfoLB");
            Host.Tap("trAboutLB");
            // Only the lines added after the About page opens are compared, in tap order,
            // including both map choices for the location row.
            int before = Host.Lines.Count;
            foreach (string row in new[] { "trCallTV", "admin@company.example", "trWebsiteIV", "trFbIV", "trWhatsappIV" })
                Host.Tap(row);
            foreach (string choice in new[] { R.GoogleMaps, R.Waze })
            {
                Host.Tap("trLocationDesTV");
                Host.Answer(choice);
            }
            Assert.Equal(new[] { "dial: 60100000000", "open: mailto:admin@company.example", "open: http://www.company.example",
                "open: fb://page/000000000000000", "open: https://api.whatsapp.com/send?phone=+60100000000&text=",
                "open: http://maps.google.com/maps?q=https://www.google.com/maps/place/Sample+Office/@0.0,0.0,17z",
                "open: https://waze.com/ul?q=https://www.google.com/maps/place/Sample+Office/@0.0,0.0,17z&0.000000&0.000000&navigate=yes" },
                Host.Lines.Skip(before));
        }

        [Fact]
        public void SettingsEmptyCartAfterYesLanguageComingSoonAndProfile()
        {
            Login();
            Assert.StartsWith("Done", braviNexClass.trUpdateCartPhoto("4R", "P4RGL", "PH001=2", "1.50", "2", "pcs", "3.00", "", "C12345", "Glossy"));
            OpenMenu("trUserControlLB");
            Host.Tap("trSettingLB");
            // Answering No leaves the cart line in place; only Yes empties the table and reports
            // success.
            Host.Tap("Empty my cart");
            Host.Answer(R.No);
            braviNexClass.trGetDataFromSalesDb("cart_User", "");
            Assert.Single(braviNexClass.sqRowHash.Rows.Cast<DataRow>());
            Host.Tap("Empty my cart");
            Assert.Contains("alert: " + R.Attention + " - Confirm to empty your cart?", Host.Show());
            Host.Answer(R.Yes);
            Assert.Contains("alert: Succeed - Cart is empty now.", Host.Show());
            Host.Answer("OK");
            Assert.StartsWith("Done", braviNexClass.trGetDataFromSalesDb("cart_User", ""));
            Assert.Empty(braviNexClass.sqRowHash.Rows);

            // Language is not offered yet, and User profile opens ProfilePage.
            Host.Tap("Language");
            Assert.EndsWith("toast: Coming soon", Host.Show());
            Host.Tap("User profile");
            Assert.Equal("ProfilePage", Top);
        }

        void ScanQr(string text)
        {
            // A temporary PNG holds a 200 by 200 QR of the text and is deleted once the scanner
            // has read it.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            var writer = new ZXing.BarcodeWriter { Format = ZXing.BarcodeFormat.QR_CODE, Options = new ZXing.Common.EncodingOptions { Width = 200, Height = 200 } };
            using (var bitmap = writer.Write(text))
                bitmap.Save(file, System.Drawing.Imaging.ImageFormat.Png);
            Host.Scan(file);
            File.Delete(file);
        }

        [Fact]
        public void QrScannerShowsTextToCopyOrShareAndOpensUrlOnHome()
        {
            Login();
            OpenMenu("trUserControlLB");
            Host.Tap("trQRScannerLB");
            ScanQr("Hello QR");
            Assert.Contains("label trResultLB: Hello QR", Host.Show());
            Host.Tap("trCopyBut");
            var screen = Host.Show();
            // The copy alert shows the text inside the resource message, and the clipboard
            // receives it; answering OK clears the result.
            Assert.Contains("alert: " + R.Succeed + " - " + R.YourCopiedTextIs + "Hello QR)", screen);
            Assert.EndsWith("clipboard: Hello QR", screen);
            Host.Answer(R.Ok);
            Assert.DoesNotContain("trResultLB", Host.Show());
            ScanQr("Hello again");
            Host.Tap("trShareBut");
            // Sharing sends the app's store link rather than the scanned text.
            Assert.EndsWith("share: http://play.google.com/store/apps/details?id=com.g1.sampleapp", Host.Show());

            // Scanning the payment URL leaves the scanner. Going back lands on the main page,
            // where a web view shows the scanned page.
            ScanQr(V.strUrlPayment);
            Assert.NotEqual("QrScannerPage", Top);
            Host.Back();
            Assert.Matches(@"\[MainPageDetail\] ==\s+toolbar: \[menu\]\s+web trScanResultWV: Sample Photo Print Shop payment", Host.Show());
        }

        [Fact]
        public void CreditCardLoadsPaymentPage()
        {
            Login();
            OpenMenu("trPaymentLB");
            Host.Tap("trCreditCardLB");
            Assert.Contains("web trPaymentWV: Sample Photo Print Shop payment", Host.Show());
        }

        [Fact]
        public void BackOnMainPageAsksToCloseNoKeepsYesCloses()
        {
            Login();
            Host.Back();
            // Back on the main page asks before quitting. No keeps the app on MainPageDetail, and
            // only Yes sets HasQuit.
            Assert.Contains("alert: Close Application - Are you sure you want to close application? [Yes] [No]", Host.Show());
            Host.Answer("No");
            Assert.False(Host.HasQuit);
            Assert.Equal("MainPageDetail", Top);
            Host.Back();
            Host.Answer("Yes");
            Assert.True(Host.HasQuit);
        }
    }
}
