/*
 * Confirms a cart purchase. It loads the local cart rows into pipe-joined lines and a running
 * total, then shows that amount, the order reference and the delivery details. It fills the static
 * Class.g1Gateway fields before opening PaymentPage. When the page reappears after that step, or
 * when the check button is pressed, it asks the server for the payment status, stores the receipt
 * text in the cart, reloads the cart and uploads it as the order. Each server request is set up
 * through static fields on vellaNixCore just before trSendToG1Server is called, so every request
 * shares and overwrites that state.
 */
using vellaNixCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace mivanor.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentConfirmationPage : ContentPage
    {
        /// <summary>
        /// Sum of each cart row total that parses as a number. trGetCartInfo resets it to 0 and
        /// rebuilds it. It is later sent, with two decimals, as both the gateway amount and the
        /// status-check amount.
        /// </summary>
        double dTxnAmt = 0;
        /// <summary>
        /// One pipe-joined line per cart row, rebuilt on each trGetCartInfo call and uploaded as
        /// the order body.
        /// </summary>
        List<string> strCartList = new List<string>();
        /// <summary>
        /// Name of the cart row whose code is "orderInfo". It stays empty if no such row exists,
        /// and server status replies are matched against it.
        /// </summary>
        string strRefNo = string.Empty;

        /// <summary>
        /// Set just before PaymentPage is pushed and cleared in OnAppearing, so only the first
        /// return to this page after a payment attempt starts the automatic status check.
        /// </summary>
        bool boolPaymentCB = false;

        /// <summary>
        /// "new" is the flow straight from delivery entry and offers the proceed button. Any other
        /// value reopens an existing order, offers only the check button and reads the delivery
        /// details from the stored order info.
        /// </summary>
        public PaymentConfirmationPage(string strAction)
        {
            InitializeComponent();

            if (strAction == "new")
            {
                trProceedPaymentBtn.IsVisible = true;
            }
            else
            {
                trProceedPaymentBtn.IsVisible = false;

                trCheckPaymentBtn.IsVisible = true;
            }

            // The cart must be loaded before trInitView, because the view shows dTxnAmt and
            // strRefNo and only this call fills them; its status string is ignored here.
            trGetCartInfo();

            trInitView(strAction);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (boolPaymentCB == true)
            {
                // trProceedToOrdering is async void, so this call returns at its first await and
                // the flag is cleared while the status request is still running.
                trProceedToOrdering();

                boolPaymentCB = false;
            }
        }

        /// <summary>
        /// Reads the "cart_User" table through braviNexClass, whose rows come back in the shared
        /// sqRowHash table, and returns a "Done"/"Error" status string. A failed read returns the
        /// lookup's own message and leaves the total at 0 and the list empty.
        /// </summary>
        private string trGetCartInfo()
        {
            dTxnAmt = 0;

            string strReturn = string.Empty;

            strCartList = new List<string>();

            strReturn = braviNexClass.trGetDataFromSalesDb("cart_User", "");

            if (strReturn.StartsWith("Done"))
            {
                if (braviNexClass.sqRowHash.Rows.Count > 0)
                {
                    DataTable dt = braviNexClass.sqRowHash;

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // Every line starts with the merchant id currently held in vellaNixCore,
                        // which is why trSubmitOrder_Execution sets that id before it reloads the
                        // cart.
                        string strMercId = vellaNixCore.vellaNixCore.strMercId;
                        string strCode = dt.Rows[i]["code"].ToString();
                        string strName = dt.Rows[i]["name"].ToString();
                        string strPrice = dt.Rows[i]["price"].ToString();
                        string strUnit = dt.Rows[i]["unit"].ToString();
                        string strTotal = dt.Rows[i]["total"].ToString();
                        string strRemark = dt.Rows[i]["remark"].ToString();
                        string strExPrint = dt.Rows[i]["exPrint"].ToString();
                        // The line's time is taken when the cart loads, not stored with the row,
                        // so a reload just before upload stamps every line with the upload time;
                        // ref6 gets the same kind of stamp.
                        string strDatetime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        string strServer = dt.Rows[i]["server"].ToString();
                        string strStatus = dt.Rows[i]["status"].ToString();
                        // Lines are numbered by row position behind a fixed "1-" prefix, so the
                        // third row (i = 2) becomes "1-3".
                        string strOrdLine = "1-" + (i + 1).ToString();
                        string strGstType = dt.Rows[i]["gstType"].ToString();
                        string strGstTax = dt.Rows[i]["gstTax"].ToString();
                        string strGstAmount = dt.Rows[i]["gstAmount"].ToString();
                        string strRef1 = dt.Rows[i]["ref1"].ToString();
                        string strRef2 = dt.Rows[i]["ref2"].ToString();
                        string strRef3 = dt.Rows[i]["ref3"].ToString();
                        string strRef4 = dt.Rows[i]["ref4"].ToString();
                        string strRef5 = dt.Rows[i]["ref5"].ToString();

                        string strRef6 = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                        // Empty fields become the literal "nil", so every field after the merchant
                        // id holds text in the joined line.
                        if (string.IsNullOrEmpty(strCode))
                        {
                            strCode = "nil";
                        }
                        if (string.IsNullOrEmpty(strName))
                        {
                            strName = "nil";
                        }
                        if (string.IsNullOrEmpty(strPrice))
                        {
                            strPrice = "nil";
                        }
                        if (string.IsNullOrEmpty(strUnit))
                        {
                            strUnit = "nil";
                        }
                        if (string.IsNullOrEmpty(strTotal))
                        {
                            strTotal = "nil";
                        }
                        else //Get transaction amount total
                        {
                            // A total such as "RM 12.50" is stripped to "12.50", which parses and
                            // adds 12.5 to dTxnAmt; the stripped text is also what goes into the
                            // line. A total that still fails to parse stays in the line but adds
                            // nothing.
                            if (strTotal.Contains("RM"))
                            {
                                strTotal = strTotal.Replace("RM", "");
                                // Removing all white spaces  
                                strTotal = strTotal.Replace(" ", "");
                            }

                            double dTotal;

                            if (double.TryParse(strTotal, out dTotal))
                            {
                                dTxnAmt += dTotal;
                            }
                        }
                        if (string.IsNullOrEmpty(strRemark))
                        {
                            strRemark = "nil";
                        }
                        if (string.IsNullOrEmpty(strExPrint))
                        {
                            strExPrint = "nil";
                        }
                        if (string.IsNullOrEmpty(strDatetime))
                        {
                            strDatetime = "nil";
                        }
                        if (string.IsNullOrEmpty(strServer))
                        {
                            strServer = "nil";
                        }
                        if (string.IsNullOrEmpty(strStatus))
                        {
                            strStatus = "nil";
                        }
                        if (string.IsNullOrEmpty(strOrdLine))
                        {
                            strOrdLine = "nil";
                        }
                        if (string.IsNullOrEmpty(strGstType))
                        {
                            strGstType = "nil";
                        }
                        if (string.IsNullOrEmpty(strGstTax))
                        {
                            strGstTax = "nil";
                        }
                        if (string.IsNullOrEmpty(strGstAmount))
                        {
                            strGstAmount = "nil";
                        }
                        if (string.IsNullOrEmpty(strRef1))
                        {
                            strRef1 = "nil";
                        }
                        if (string.IsNullOrEmpty(strRef2))
                        {
                            strRef2 = "nil";
                        }
                        if (string.IsNullOrEmpty(strRef3))
                        {
                            strRef3 = "nil";
                        }
                        if (string.IsNullOrEmpty(strRef4))
                        {
                            strRef4 = "nil";
                        }
                        if (string.IsNullOrEmpty(strRef5))
                        {
                            strRef5 = "nil";
                        }
                        if (string.IsNullOrEmpty(strRef6))
                        {
                            strRef6 = "nil";
                        }

                        // The line holds 21 fields in this order: merchant id, code, name, price,
                        // unit, total, remark, exPrint, time, server, status, order line, the
                        // three GST fields, ref1 to ref5, and the time stamp in ref6.
                        string strItem = strMercId + "|" + strCode + "|" + strName + "|" +
                            strPrice + "|" +
                            strUnit + "|" +
                            strTotal + "|" +
                            strRemark + "|" +
                            strExPrint + "|" +
                            strDatetime + "|" +
                            strServer + "|" +
                            strStatus + "|" +
                            strOrdLine + "|" +
                            strGstType + "|" +
                            strGstTax + "|" +
                            strGstAmount + "|" +
                            strRef1 + "|" +
                            strRef2 + "|" +
                            strRef3 + "|" +
                            strRef4 + "|" +
                            strRef5 + "|" +
                            strRef6
                            ;

                        strCartList.Add(strItem);

                        // This check runs after the "nil" substitution, so an orderInfo row with
                        // an empty name gives the reference "nil". If several rows match, the last
                        // one wins.
                        if (strCode == "orderInfo")
                        {
                            strRefNo = strName;
                        }
                    }

                    return "Done: Cart loaded.";
                }
                else
                {
                    return "Error: Cart loaded with 0 items inside.";
                }
            }
            else
            {
                return strReturn;
            }
        }

        /// <summary>
        /// Fills the screen from the values trGetCartInfo left in the fields; for example, an
        /// amount of 12.5 is shown as "RM 12.50".
        /// </summary>
        private void trInitView(string strAction)
        {
            trProceedPaymentBtn.BackgroundColor = Color.FromHex(App.strBarColor);
            trCheckPaymentBtn.BackgroundColor = Color.FromHex(App.strBarColor);

            trTxnAmtET.Text = "RM " + string.Format("{0:0.00}", dTxnAmt);
            trTxnRefET.Text = strRefNo;
            trTxnDescET.Text = vellaNixCore.vellaNixCore.strUserId ?? "";

            if (strAction == "new")
            {
                // For a new order the delivery details come from the JSON kept in
                // DeliveryAddressPage.strDeliveryInfo. If that JSON does not parse, the fields
                // stay as they are and no message is shown.
                if (trParseForDeliveryInfo(DeliveryAddressPage.strDeliveryInfo, out Class.clsDeliveryInfo dataReturn))
                {
                    trRecipientET.Text = dataReturn.recipient;
                    trEmailET.Text = dataReturn.email;
                    trPhoneET.Text = dataReturn.phone;
                    // Address lines are joined with single spaces, so an empty line leaves a
                    // double space.
                    trDeliveryAddET.Text = dataReturn.addLine1 + " " + dataReturn.addLine2 + " " + dataReturn.addLine3 + " " + dataReturn.addLine4;
                }
            }
            else
            {
                trGetDeliveryInfo();
            }
        }

        /// <summary>
        /// Reads an existing order's delivery details from the ref3 column of the first order-info
        /// row, where they are kept as Base64 JSON. Each failure shows an error alert, except
        /// decoded text that fails to parse, which leaves the fields unchanged without a message.
        /// </summary>
        private void trGetDeliveryInfo()
        {
            string strReturn = braviNexClass.trCheckForOrderInfo();

            if (strReturn.StartsWith("Done"))
            {
                DataTable dt = braviNexClass.sqRowHash;
                if (dt.Rows.Count > 0)
                {
                    string strInfo = dt.Rows[0]["ref3"].ToString();

                    // The encoding is checked first, so a plain or damaged value is reported as
                    // invalid instead of reaching the decoder.
                    if (vellaNixCore.vellaNixCore.trBase64Check(strInfo))
                    {
                        strInfo = vellaNixCore.vellaNixCore.trDecodeFromBase64(strInfo);

                        if (trParseForDeliveryInfo(strInfo, out Class.clsDeliveryInfo dataReturn))
                        {
                            trRecipientET.Text = dataReturn.recipient;
                            trEmailET.Text = dataReturn.email;
                            trPhoneET.Text = dataReturn.phone;
                            trDeliveryAddET.Text = dataReturn.addLine1 + " " + dataReturn.addLine2 + " " + dataReturn.addLine3 + " " + dataReturn.addLine4;
                        }
                    }
                    else
                    {
                        var alert_delivery_info_error = braviNexClass.trShowErrorAlert(AppResources.AppResources.Error,
                            "Invalid delivery information.");
                        braviNexClass.trShowInteractive(alert_delivery_info_error);
                    }
                }
                else
                {
                    var alert_delivery_info_error = braviNexClass.trShowErrorAlert(AppResources.AppResources.Error,
                            "Delivery information not found.");
                        braviNexClass.trShowInteractive(alert_delivery_info_error);
                }
            }
            else
            {
                var alert_delivery_info_error = braviNexClass.trShowErrorAlert(AppResources.AppResources.Error,
                            strReturn);
                        braviNexClass.trShowInteractive(alert_delivery_info_error);
            }
        }

        /// <summary>
        /// Returns false on input that starts with "Error" or on JSON that cannot be parsed. dataReturn
        /// is never left unassigned, so callers only read its fields after a true result.
        /// </summary>
        private bool trParseForDeliveryInfo(string strInput, out Class.clsDeliveryInfo dataReturn)
        {
            dataReturn = new Class.clsDeliveryInfo();

            if (strInput.StartsWith("Error") == false)
            {
                try
                {
                    dataReturn = Newtonsoft.Json.JsonConvert.DeserializeObject<Class.clsDeliveryInfo>(strInput);

                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        private void trProceedPaymentBtn_Clicked(object sender, EventArgs e)
        {
            trProcessPayment_Execution();
        }

        /// <summary>
        /// Validates the three contact fields, copies the payment details into the static
        /// Class.g1Gateway fields, then opens PaymentPage. The amount goes out as text like
        /// "12.50", without the "RM" prefix shown on screen.
        /// </summary>
        private async void trProcessPayment_Execution()
        {
            string strErr = string.Empty;

            if (trCheckInfo(out strErr) == false)
            {
                var alert_invalid_info = braviNexClass.trShowErrorAlert("Error", strErr);
                braviNexClass.trShowInteractive(alert_invalid_info);

                return;
            }
            else
            {
                Class.g1Gateway.strTxnType = "PAY";
                Class.g1Gateway.strTxnAmount = string.Format("{0:0.00}", dTxnAmt);
                Class.g1Gateway.strTxnOrderRef = strRefNo;
                // The order description is a fixed text followed by the current user id.
                Class.g1Gateway.strTxnOrderDesc = "The One Photo APP Purchase - " + vellaNixCore.vellaNixCore.strUserId;
                Class.g1Gateway.strTxnName = trRecipientET.Text;
                Class.g1Gateway.strTxnEmail = trEmailET.Text;
                Class.g1Gateway.strTxnPhone = trPhoneET.Text;

                // Raised once the details pass, so it tells OnAppearing to verify the payment when
                // the user comes back from the payment page.
                boolPaymentCB = true;

                // PushAsync completes once the payment page is shown, not when the user leaves it,
                // so the check button is revealed while that page is still open.
                await Navigation.PushAsync(new PaymentPage("auto"));

                trCheckPaymentBtn.IsVisible = boolPaymentCB;
            }
        }

        /// <summary>
        /// Checks email, then phone, then recipient, and reports only the first empty one. Text
        /// made only of spaces passes, and no format is checked.
        /// </summary>
        private bool trCheckInfo(out string strErr)
        {
            strErr = string.Empty;

            if (string.IsNullOrEmpty(trEmailET.Text))
            {
                strErr = "Invalid email address";

                return false;
            }
            if (string.IsNullOrEmpty(trPhoneET.Text))
            {
                strErr = "Invalid phone number";

                return false;
            }
            if (string.IsNullOrEmpty(trRecipientET.Text))
            {
                strErr = "Invalid recipient";

                return false;
            }

            return true;
        }

        private void trCheckPaymentBtn_Clicked(object sender, EventArgs e)
        {
            trCheckPaymentStatus_Execution();
        }

        /// <summary>
        /// Manual path from the check button. It submits the order only when the reply starts with
        /// "Done" and contains the order reference.
        /// </summary>
        private async void trCheckPaymentStatus_Execution()
        {
            string strReturn = string.Empty;

            strReturn = await trCheckPaymentStatus();

            // String.Contains with an empty string is always true, so when no "orderInfo" row set
            // a reference, only the "Done" prefix decides.
            if (strReturn.StartsWith("Done") && strReturn.Contains(strRefNo ?? ""))
            {
                trSubmitOrder_Execution();
            }
            else
            {
                var alert_banking_transaction_result = braviNexClass.trShowErrorAlert("Error", strReturn);
                braviNexClass.trShowInteractive(alert_banking_transaction_result);
            }
        }

        /// <summary>
        /// The call to trSendToG1Server takes only the number 15, so the request itself is carried
        /// by the static fields set here. They must be assigned before the call, and the next
        /// request overwrites them.
        /// </summary>
        private async Task<string> trCheckPaymentStatus()
        {
            string strReturn = string.Empty;

            vellaNixCore.vellaNixCore.strAction = "custCheckFpxCardStatus";
            vellaNixCore.vellaNixCore.strMethod = "uidpass";
            // The remark is a semicolon list of key=value pairs. docId is the reference shown on
            // screen, and amount uses the same two-decimal text sent to the gateway, e.g.
            // "amount=12.50".
            vellaNixCore.vellaNixCore.strRemark = "targetId=" + vellaNixCore.vellaNixCore.strMercId +
                ";custId=" + vellaNixCore.vellaNixCore.strUserId + ";docId=" + trTxnRefET.Text + ";amount=" + string.Format("{0:0.00}", dTxnAmt);

            var alert_processing = braviNexClass.trShowLoadingAlert("CreditCard FPX", "Verifying data with server...");

            var alert_processing_displayed = braviNexClass.trShowInteractive(alert_processing);

            // The request and the receipt storage run off the UI thread while the loading alert
            // stays up; the alert is disposed only after both finish.
            await Task.Run(async () =>
            {
                strReturn = await vellaNixCore.vellaNixCore.trSendToG1Server(15);

                if (strReturn.StartsWith("Done"))
                {
                    if (strReturn.Contains(strRefNo ?? ""))
                    {
                        /* To prevent breaking when text conversion between client and server */

                        string strPaymentInCombined = string.Empty;

                        // Example: the reply "Done: ok\nline A\nline B" keeps "line A\nline B",
                        // which is Base64-encoded before storing. A reply with no newline stores
                        // "nil".
                        if (strReturn.Contains("\n"))
                        {
                            string[] strResult = strReturn.Split(new string[] { "\n" }, StringSplitOptions.None);

                            List<string> lstResult = new List<string>();

                            foreach (string strItem in strResult)
                            {
                                if (strItem.StartsWith("Done: ") == false)
                                {
                                    lstResult.Add(strItem);
                                }
                            }

                            strPaymentInCombined = string.Join("\n", lstResult);

                            strPaymentInCombined = vellaNixCore.vellaNixCore.trEncodeToBase64(strPaymentInCombined);
                        }
                        else
                        {
                            strPaymentInCombined = "nil";
                        }

                        // The receipt is saved into the local cart so that the reload in
                        // trSubmitOrder_Execution includes it in the uploaded lines.
                        braviNexClass.trInsertReceiptInfoIntoCartItemPhoto(strPaymentInCombined);
                    }
                }
            });

            alert_processing_displayed.Dispose();

            return strReturn;
        }

        /// <summary>
        /// Automatic path, run from OnAppearing after returning from PaymentPage. It matches
        /// trCheckPaymentStatus_Execution except that it uses the localized error title.
        /// </summary>
        private async void trProceedToOrdering()
        {
            string strReturn = string.Empty;

            strReturn = await trCheckPaymentStatus();

            if (strReturn.StartsWith("Done") && strReturn.Contains(strRefNo ?? ""))
            {
                trSubmitOrder_Execution();
            }
            else
            {
                var alert_banking_transaction_result = braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, strReturn);
                braviNexClass.trShowInteractive(alert_banking_transaction_result);
            }
        }

        private async void trSubmitOrder_Execution()
        {
            string strReturn = string.Empty;

            vellaNixCore.vellaNixCore.strAction = "custUploadOrderData";

            // The merchant id set here also becomes the first field of every cart line built by
            // the reload below, so it must be set before trGetCartInfo.
            vellaNixCore.vellaNixCore.strMercId = "M100005";

            vellaNixCore.vellaNixCore.strMethod = "uidpass";

            // Unlike the status check, this remark carries no reference or amount; the order data
            // travels in strPItem.
            vellaNixCore.vellaNixCore.strRemark = "targetId=" + vellaNixCore.vellaNixCore.strMercId + ";custId=" + vellaNixCore.vellaNixCore.strUserId;

            trGetCartInfo(); // the orderInfo line now holds the receipt that the status check stored

            var alert_loading = braviNexClass.trShowLoadingAlert("Submitting order", "Processing...");

            var alert_loading_displayed = braviNexClass.trShowInteractive(alert_loading);

            // Each line gets a trailing newline, so two rows give "line1\nline2\n". The whole text
            // is Base64-encoded into vellaNixCore.strPItem before the send.
            await Task.Run(async () =>
            {
                string strPItem = string.Empty;

                foreach (string strCartItem in strCartList)
                {
                    strPItem += strCartItem + "\n";
                }

                vellaNixCore.vellaNixCore.strPItem = vellaNixCore.vellaNixCore.trEncodeToBase64(strPItem);

                strReturn = await vellaNixCore.vellaNixCore.trSendToG1Server(15);
            });

            alert_loading_displayed.Dispose();

            if (strReturn.StartsWith("Done"))
            {
                InteractiveAlert.InteractiveAlertConfig alert_ordering_succeed = braviNexClass.trShowSuccessAlert(AppResources.AppResources.Succeed,
                               AppResources.AppResources.OrderSubmitSuccess);

                braviNexClass.trShowInteractive(alert_ordering_succeed);

                // The local cart is cleared as soon as the success alert is shown, before the user
                // presses OK.
                trDeleteFromCartExecution();

                // Pressing OK opens a new MainPage as a modal inside a new NavigationPage with the
                // app bar color.
                alert_ordering_succeed.OkButton.Action += () =>
                {
                    Navigation.PushModalAsync(new NavigationPage(new Pages.Nav.MainPage()) { BarBackgroundColor = Color.FromHex(App.strBarColor), BarTextColor = Color.White });
                };
            }
            else
            {
                var alert_ordering_error = braviNexClass.trShowErrorAlert("Error", strReturn);
                braviNexClass.trShowInteractive(alert_ordering_error);
            }
        }

        /// <summary>
        /// Drops the cart table, then passes the same name to trCheckIfSalesTableExist, so the
        /// table is checked right after the drop.
        /// </summary>
        private void trDeleteFromCartExecution()
        {
            braviNexClass.trDropSqTableSales("cart_User");

            braviNexClass.trCheckIfSalesTableExist("cart_User");
        }
    }
}
