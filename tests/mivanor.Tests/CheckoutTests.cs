/*
 * Runs checkout through the hosted app against the in-process server. A cart line is written to
 * the local cart, the cart is submitted, a delivery address is chosen, and the confirmation page
 * and the stored order info are checked against each other. Card payment is confirmed only when
 * the user comes back or taps check; after that the server's order and invoice and the emptied
 * local cart are checked. Order and invoice lists are compared with the server's own records
 * filtered the same way. Server request counters are read before an action and compared after it,
 * so each assertion counts only the requests that action caused.
 */
using System;
using System.Linq;
using System.Text;
using mivanor.Pages;
using Xamarin.Forms;
using Xunit;
using Core = vellaNixCore.vellaNixCore;
using R = mivanor.AppResources.AppResources;

namespace mivanor.Tests
{
    /// <summary>Delivery address, card payment, orders, invoices and the e-wallet.</summary>
    public class CheckoutTests : AppTest
    {
        /// <summary>
        /// Cart fields that the app later decodes are written as Base64 of UTF-8 text, the form
        /// trDecodeFromBase64 reads back.
        /// </summary>
        static string B64(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
        /// <summary>
        /// Search dates are typed as yyyy-MM-dd, offset from today; Day(-30) is thirty days before
        /// the current date.
        /// </summary>
        static string Day(int days) => DateTime.Today.AddDays(days).ToString("yyyy-MM-dd");
        string Text(string name) => Host.Find<Label>(name).Text;

        /// <summary>Logs in and puts a cart line in as PhotoCollectionPage's Add to cart does: PH001 x 2, PH002 x 1 on 4R Glossy.</summary>
        void LoginWithCart(string id = "12345", string password = "secret1")
        {
            Login(id, password);
            // The line is priced 1.50 with unit 3, which the cart test reads back as the price and
            // unit columns, and a line total of 4.50. That 4.50 is what the confirmation page
            // shows as RM 4.50 and what the paid order must carry.
            Assert.StartsWith("Done", braviNexClass.trUpdateCartPhoto("4R", "P4RGL", B64("{\"PH001\":\"2\",\"PH002\":\"1\"}"), "1.50", "3", "pcs", "4.50", "", Core.strUserId, "4R Glossy"));
        }

        /// <summary>From the cart's Submit order to PaymentConfirmationPage with the profile's address.</summary>
        string SubmitWithProfileAddress()
        {
            Host.Show(new MyCartPage());
            Host.Tap("trSubmitOrderBtn");
            // Picker index 1 fills the address fields from the server profile, so Confirm can go
            // straight on to PaymentConfirmationPage.
            Host.Pick("trAddressP", 1);
            Host.Tap("trConfirmBtn");
            return Host.Show();
        }

        [Fact]
        public void DeliveryAddressChoicesFillTheFieldsAndNextOpensConfirmation()
        {
            LoginWithCart();
            // The count is taken after login, so the +1 below shows that submitting the cart
            // fetches the profile exactly once more.
            int profiles = Server.RequestCount("mercGetAgentProfile");
            Host.Show(new MyCartPage());
            Host.Tap("trSubmitOrderBtn");
            Assert.Contains("[DeliveryAddressPage]", Host.Show());
            Assert.Equal(profiles + 1, Server.RequestCount("mercGetAgentProfile"));

            // For a complete profile, option 0 hides the recipient fields and raises no Incomplete
            // toast.
            Host.Pick("trAddressP", 0);
            var screen = Host.Show();
            Assert.DoesNotContain("trFullNameET", screen);
            Assert.DoesNotContain("Incomplete", screen);
            Host.Pick("trAddressP", 1);
            screen = Host.Show();
            Assert.Contains("entry trAdd1ET: 1 Sample Street", screen);
            Assert.Contains("entry trCityET: Sample City", screen);
            Assert.Contains("entry trEmailET: ann@mail.example", screen);
            // Option 2 clears the fields, which the screen shows as ().
            Host.Pick("trAddressP", 2);
            screen = Host.Show();
            Assert.Contains("entry trAdd1ET: ()", screen);
            Assert.Contains("entry trPhoneET: ()", screen);

            foreach (var (field, value) in new[] { ("trFullNameET", "Cy Ong"), ("trAdd1ET", "9 New Lane"), ("trPostcodeET", "40000"), ("trCityET", "Shah Alam"), ("trStateET", "Selangor"), ("trCountryET", "Malaysia"), ("trEmailET", "cy@mail.example"), ("trPhoneET", "0111111111") })
                Host.Type(field, value);
            Host.Tap("trConfirmBtn");
            screen = Host.Show();
            Assert.Contains("[PaymentConfirmationPage]", screen);
            Assert.Contains("label trTxnAmtET: RM 4.50", screen);
            Assert.Contains("label trRecipientET: Cy Ong", screen);
            // The delivery line joins address and postcode with a double space, then city, state
            // and country separated by commas, exactly as spaced here.
            Assert.Contains("label trDeliveryAddET: 9 New Lane  40000 , Shah Alam Selangor , Malaysia", screen);
            Assert.Contains("[Proceed to payment]", screen);

            // Confirming also writes a local order info row. Its name is the transaction reference
            // on screen, and its ref3 holds Base64 JSON that includes the typed recipient.
            Assert.StartsWith("Done", braviNexClass.trCheckForOrderInfo());
            var info = braviNexClass.sqRowHash.Rows[0];
            Assert.Equal(Text("trTxnRefET"), info["name"]);
            Assert.Contains("\"recipient\":\"Cy Ong\"", Core.trDecodeFromBase64(info["ref3"].ToString()));
        }

        [Fact]
        public void IncompleteProfileShowsRecipientFieldsAndNextKeepsThePage()
        {
            // Accounts is changed under the server's SyncRoot lock. The added account has no
            // phone, so its profile counts as incomplete.
            lock (Server.SyncRoot)
                Server.Accounts.Add(new G1Server.Account { id = "19901", password = "nophone", nameFirst = "Dee", nameLast = "Lim", email = "dee@mail.example" });
            LoginWithCart("19901", "nophone");
            Host.Show(new MyCartPage());
            Host.Tap("trSubmitOrderBtn");
            // With no phone on the profile, option 0 shows the recipient fields, prefilled with
            // the first and last name, plus a toast instead of hiding them.
            Host.Pick("trAddressP", 0);
            var screen = Host.Show();
            Assert.Contains("toast: Incomplete of information.", screen);
            Assert.Contains("entry trFullNameET: Dee Lim", screen);
            Assert.Contains("entry trPhoneET: ()", screen);

            // An empty phone makes Confirm fail: the page stays, an alert is raised and no order
            // info row is written, so trCheckForOrderInfo reports Error.
            Host.Tap("trConfirmBtn");
            screen = Host.Show();
            Assert.Contains("[DeliveryAddressPage]", screen);
            Assert.Contains("alert: Error - Invalid phone number. [OK]", screen);
            Assert.StartsWith("Error", braviNexClass.trCheckForOrderInfo());
        }

        [Fact]
        public void CardPaymentIsCheckedOnReturnAndUploadsTheOrderOncePaid()
        {
            LoginWithCart();
            SubmitWithProfileAddress();
            string id = Text("trTxnRefET");
            // This is the upload count before payment; returning unpaid must leave it unchanged.
            int uploads = Server.RequestCount("custUploadOrderData");

            Host.Tap("trProceedPaymentBtn");
            var screen = Host.Show();
            Assert.Contains("[PaymentPage]", screen);
            Assert.Contains("Payment pending Order " + id + ": MYR 4.50", screen);
            // The server's payment request for this order carries the cart total, 4.50.
            var request = Server.PaymentRequests.Last(p => p.OrderId == id);
            Assert.Equal("4.50", request.Amount);

            // Going back from the payment page makes the confirmation page check payment. While
            // the order is unpaid, it alerts and uploads nothing, and the server has no order yet.
            Host.Back();
            screen = Host.Show();
            Assert.Contains("[PaymentConfirmationPage]", screen);
            Assert.Contains("alert: Error - Error: Payment for order " + id + " not received. [OK]", screen);
            Assert.Equal(uploads, Server.RequestCount("custUploadOrderData"));
            Assert.Null(Server.Orders.FirstOrDefault(o => o.Id == id));

            Host.Answer("OK");
            // Once the server marks the order paid, a manual check uploads it. The order becomes
            // Paid for 4.50 and an invoice with the receipt text is created. The photo counts
            // survive from the Base64 JSON, and the local cart table is emptied.
            Server.MarkPaid(id);
            Host.Tap("trCheckPaymentBtn");
            Assert.Contains("alert: " + R.Succeed + " - " + R.OrderSubmitSuccess + " [OK]", Host.Show());
            var order = Server.Orders.Single(o => o.Id == id);
            Assert.Equal(("12345", "Paid", 4.50m), (order.UserId, order.Status, order.Amount));
            // pItem is Base64 of newline-separated lines with |-separated fields; field index 8 of
            // the first line must parse as a timestamp within the last two minutes.
            var line = Core.trDecodeFromBase64(Server.RequestsFor("custUploadOrderData").Last()["pItem"]).Split('\n')[0].Split('|');
            Assert.InRange(DateTime.ParseExact(line[8], "yyyy-MM-dd HH:mm:ss", null), DateTime.Now.AddMinutes(-2), DateTime.Now);
            Assert.Equal("2", order.Lines.Single().Photos["PH001"]);
            var invoice = Server.Invoices.Single(i => i.OrderId == id);
            Assert.Contains("Receipt for order " + id, invoice.Detail);
            braviNexClass.trGetDataFromSalesDb("cart_User", "");
            Assert.Empty(braviNexClass.sqRowHash.Rows);

            // Dismissing the success alert returns to the main page.
            Host.Answer("OK");
            Assert.Contains("[MainPageDetail]", Host.Show());
        }

        [Fact]
        public void CartWithReceiptGoesStraightToCheckAndUploads()
        {
            LoginWithCart();
            // This builds a cart that already holds a receipt: an orderInfo line with recipient
            // JSON and a zero price, plus the receipt text. The server marks the order paid before
            // submit is tapped.
            string id = Core.trGetOrderId("");
            braviNexClass.trUpdateCartPhoto(id, "orderInfo", B64("{\"opt\":\"school\",\"recipient\":\"Ann Lee\",\"addLine1\":\"school\",\"email\":\"ann@mail.example\",\"phone\":\"0123456789\"}"), "0.00", "0", "nil", "0.00", "", Core.strUserId, id);
            braviNexClass.trInsertReceiptInfoIntoCartItemPhoto(B64("Receipt for order " + id));
            Server.MarkPaid(id);

            Host.Show(new MyCartPage());
            Host.Tap("trSubmitOrderBtn");
            var screen = Host.Show();
            // With a receipt present, submit skips the address page and offers only the payment
            // check, with no Proceed to payment button.
            Assert.Contains("[PaymentConfirmationPage]", screen);
            Assert.Contains("label trRecipientET: Ann Lee", screen);
            Assert.DoesNotContain("Proceed to payment", screen);

            Host.Tap("trCheckPaymentBtn");
            Assert.Contains(R.OrderSubmitSuccess, Host.Show());
            // The uploaded amount is 4.50, taken from the 4R line, and not the 0.00 of the
            // orderInfo line.
            Assert.Equal(4.50m, Server.Orders.Single(o => o.Id == id).Amount);
        }

        [Fact]
        public void OrdersAreListedByDateRangeAndShowTheirDetail()
        {
            Login();
            Host.Tap("menu");
            Host.Tap("trOrderingLB");
            Host.Tap("trOrderListingLB");
            Host.Type("trStartDate", Day(-30));
            Host.Tap("trSearchBut");
            // The expected list is the server's own orders for this user from the last 30 days,
            // newest first. The list view must match it item for item and in the same order.
            var mine = Server.Orders.Where(o => o.UserId == "12345" && o.Date >= DateTime.Today.AddDays(-30)).OrderByDescending(o => o.Date).Select(o => o.Id).ToList();
            Assert.Contains("20240000000000100001", mine);
            var list = Host.Find<ListView>("MyOrderListView");
            Assert.Equal(mine, list.ItemsSource.Cast<Class.OrderItem>().Select(i => i.OrderMain));

            int requests = Server.RequestCount("custGetSalesOrderInfo");
            // Pull to refresh sends exactly one more sales order request and keeps the same number
            // of rows.
            Host.Pull("MyOrderListView");
            Assert.Equal(requests + 1, Server.RequestCount("custGetSalesOrderInfo"));
            Assert.Equal(mine.Count, list.ItemsSource.Cast<object>().Count());

            // Picking the row at that order's position in the expected list opens its detail, with
            // the photo counts and a copyable order text.
            Host.Pick("MyOrderListView", mine.IndexOf("20240000000000100001"));
            var screen = Host.Show();
            Assert.Contains("[MyOrderDetailPage]", screen);
            Assert.Contains("Photos: PH001 x 2, PH002 x 3", screen);
            Host.Tap("trCopyBut");
            screen = Host.Show();
            Assert.Contains("clipboard: Order 20240000000000100001", screen);
            Assert.Contains("toast: " + R.TextCopied, screen);

            Host.Back();
            Host.Type("trStartDate", Day(-50));
            // The test expects no orders between 50 and 40 days ago, so the list empties.
            Host.Type("trEndDate", Day(-40));
            Host.Tap("trSearchBut");
            Assert.Empty(list.ItemsSource.Cast<object>());
            requests = Server.RequestCount("custGetSalesOrderInfo");
            // Only the start moves back to 30 days ago while the end stays 40 days ago, so the
            // start is after the end. The app alerts and sends no request.
            Host.Type("trStartDate", Day(-30));
            Host.Tap("trSearchBut");
            Assert.Contains("alert: Error - " + R.InvalidDateRange + " [OK]", Host.Show());
            Assert.Equal(requests, Server.RequestCount("custGetSalesOrderInfo"));
        }

        [Fact]
        public void InvoicesAreListedAndShowTheirDetail()
        {
            Login();
            Host.Tap("menu");
            Host.Tap("trOrderingLB");
            Host.Tap("trOrderHistoryLB");
            Host.Type("trStartDate", Day(-30));
            Host.Tap("trSearchBut");
            // Invoices are filtered and ordered like orders above: this user, last 30 days, newest
            // first, compared by document number.
            var mine = Server.Invoices.Where(i => i.UserId == "12345" && i.Date >= DateTime.Today.AddDays(-30)).OrderByDescending(i => i.Date).Select(i => i.DocNo).ToList();
            Assert.Equal(mine, Host.Find<ListView>("MyInvoiceListView").ItemsSource.Cast<Class.InvoiceItem>().Select(i => i.InvoiceMain));

            Host.Pick("MyInvoiceListView", mine.IndexOf("INV000001"));
            var screen = Host.Show();
            Assert.Contains("[MyInvoiceDetailPage]", screen);
            Assert.Contains("Paid by card", screen);
            Host.Tap("trCopyBut");
            screen = Host.Show();
            Assert.Contains("clipboard: Invoice INV000001", screen);
            Assert.Contains("toast: " + R.TextCopied, screen);
        }

        [Fact]
        public void EwalletPaysByQrAndChecksUntilPaid()
        {
            Login();
            Host.Show(new EwalletPage());
            // Zero and non-numeric amounts are both rejected when a wallet is picked, before any
            // e-wallet request is sent.
            int pays = Server.RequestCount("mercEpayTransCtrl");
            foreach (var amount in new[] { "0", "abc" })
            {
                Host.Type("trAmountET", amount);
                Host.Pick("trEwalletCV", 0);
                Assert.Contains("alert: Error - " + R.InvalidAmount + " [OK]", Host.Show());
                Host.Answer("OK");
            }
            Assert.Equal(pays, Server.RequestCount("mercEpayTransCtrl"));

            // A phone set to a comma decimal culture, and a remark with quotes.
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Under de-DE, 12,5 means twelve and a half, and the server must record 12.50 with a
            // dot. The culture is restored right after the pick so later code in the test runs
            // under the original one.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            Host.Type("trAmountET", "12,5");
            Host.Type("trReferenceET", "Lunch \"Ann\"");
            Host.Pick("trEwalletCV", 1);
            System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            var screen = Host.Show();
            // Wallet index 1 is EW02, and the remark reaches the server with its quotes intact.
            var txn = Server.EwalletTransactions.Last();
            Assert.Equal(("EW02", "12.50", "Lunch \"Ann\""), (txn.WalletCode, txn.Amount, txn.Remark));
            Assert.Contains("[EwalletQRPage]", screen);
            Assert.Contains("image trQrIV: " + Server.BaseUrl + "/g1Qr/" + txn.TxnId + ".png", screen);
            Assert.Contains("label trStatusTV: Pending", screen);
            Assert.Contains("label trAmountTV: MYR 12.50", screen);
            Assert.Contains("label trReferenceTV: " + txn.TxnId, screen);
            // The QR image URL must serve real data whose first four bytes are the PNG signature.
            using (var web = new System.Net.WebClient())
                Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, web.DownloadData(Server.BaseUrl + "/g1Qr/" + txn.TxnId + ".png").Take(4));

            Host.Tap("trCheckBut");
            Assert.Contains("alert: Transaction Pending [OK]", Host.Show());
            Host.Answer("OK");
            // Sleep and then Resume make the QR page check the status by itself: exactly one more
            // request, and the pending alert again.
            int checks = Server.RequestCount("mercEpayTransCtrl");
            Host.Sleep();
            Host.Resume();
            Assert.Contains("alert: Transaction Pending [OK]", Host.Show());
            Assert.Equal(checks + 1, Server.RequestCount("mercEpayTransCtrl"));
            Host.Answer("OK");

            // After the server marks the transaction paid, the check shows Success and a Done
            // alert, and Proceed leads back to the main page.
            Server.MarkPaid(txn.TxnId);
            Host.Tap("trCheckBut");
            screen = Host.Show();
            Assert.Contains("label trStatusTV: Success", screen);
            Assert.Contains("[Done]", screen);
            Host.Answer("OK");
            Host.Tap("trProceedBut");
            Assert.Contains("[MainPageDetail]", Host.Show());
        }
    }
}
