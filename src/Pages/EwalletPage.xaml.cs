/*
 * Lets a merchant pick an e-wallet product and an amount to start a QR payment. On construction
 * the page sends a download request, parses the JSON reply into the shared dicWallet dictionary
 * and then runs the view model's load command. Choosing a product with a valid amount sends a pay
 * request and, on success, opens EwalletQRPage. Both requests follow the same order: set
 * strAction, build a JSON body, Base64-encode it into strRef3, then await trSendToG1Server(15) on
 * a worker thread. The static isTransactionStart flag is cleared each time the page is built and
 * set just before the QR page opens.
 */
using mivanor.Class;
using vellaNixCore;
using InteractiveAlert;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static vellaNixCore.vellaNixCore;

namespace mivanor.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EwalletPage : ContentPage
    {
        /// <summary>
        /// Assigned in the constructor right after the load starts; trLoadForEwallet only uses it
        /// after its first await.
        /// </summary>
        eWalletViewModel viewModel;
        /// <summary>
        /// Static, so every instance and other pages share one flag: false after each construction,
        /// true once a pay request succeeds.
        /// </summary>
        public static bool isTransactionStart { get; set; }

        public EwalletPage()
        {
            InitializeComponent();
            isTransactionStart = false;
            // This async void call returns here at its first await, so the view model below is
            // assigned before the load result reaches it.
            trLoadForEwallet();
            BindingContext = viewModel = new eWalletViewModel();
        }

        void TrHomeIV_Clicked(object sender, EventArgs e)
        {
            Navigation.PushModalAsync(new NavigationPage(new mivanor.Pages.Nav.MainPage()) { BarBackgroundColor = Color.FromHex(App.strBarColor), BarTextColor = Color.White });
        }

        /// <summary>
        /// Fire-and-forget load: clears the product dictionary, requests the product list, and on
        /// success tells the view model to reload from dicWallet.
        /// </summary>
        async void trLoadForEwallet()
        {
            string strReturn = string.Empty;

            // AddToEwalletDic keeps the first entry for each code, so stale products from an
            // earlier load would otherwise win over fresh ones.
            vellaNixCore.vellaNixCore.dicWallet.Clear();

            // Kept so the same alert can be closed at the end, after either the success or the
            // error branch.
            var alert = braviNexClass.trShowInteractive(braviNexClass.trShowLoadingAlert(AppResources.AppResources.Processing, AppResources.AppResources.DownloadEwallet));

            strAction = "mercGetEpayProduct";

            // Every 'M' is removed from the merchant id, so "M123" gives the id "123" passed to
            // trGetOrderId.
            string strOrderID = vellaNixCore.vellaNixCore.trGetOrderId(strMercId.Replace("M", ""));

            List<string> strTempList = new List<string>();
            strTempList.Add("\"format\":\"json\"");
            strTempList.Add("\"txnAct\":\"download\"");
            strTempList.Add("\"txnService\":\"e-wallet qr\"");
            strTempList.Add("\"ordId\":\"" + strOrderID + "\"");
            strTempList.Add("\"g1McCode\":\"" + strCCode + "\"");
            strTempList.Add("\"g1Mid\":\"" + strMercId + "\"");

            // The body is joined by hand, e.g. {"format":"json","txnAct":"download",...}, and then
            // Base64-encoded before sending.
            strRef3 = "{" + string.Join(",", strTempList) + "}";
            strRef3 = trEncodeToBase64(strRef3);

            await Task.Run(async () =>
            {
                strReturn = await vellaNixCore.vellaNixCore.trSendToG1Server(15);
            });

            // On failure the alert shows the raw reply in strReturn, not the parsed strErr.
            if (trParseForWalletReturn_Json(strReturn, out string strErr))
                viewModel.LoadItemsCommand.Execute(null);
            else
            {
                braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, strReturn));
            }

            alert.Dispose();
        }

        /// <summary>
        /// Returns true only when the first JSON element has txnRes "Success"; every other case
        /// returns false with a message in strErr.
        /// </summary>
        bool trParseForWalletReturn_Json(string strInput, out string strErr)
        {
            strErr = string.Empty;

            string code = string.Empty;
            string name = string.Empty;
            string description = string.Empty;
            string category = string.Empty;
            string key = string.Empty;
            string photo = string.Empty;

            if (strInput.StartsWith("Error"))
            {
                strErr = strInput;
                return false;
            }
            else
            {
                // A single object reply is wrapped so it parses as an array:
                // {"txnRes":"Success",...} becomes [{"txnRes":"Success",...}], and an empty reply
                // becomes "[]".
                if (!strInput.StartsWith("["))
                    strInput = "[" + strInput;
                if (!strInput.EndsWith("]"))
                    strInput += "]";

                try
                {
                    // Only the first element is ever examined, since every branch inside the loop
                    // returns.
                    foreach (var item in JArray.Parse(strInput))
                    {
                        JObject obj = (JObject)item;
                        if (obj.ContainsKey("txnRes"))
                        {
                            if (obj["txnRes"].ToString() == "Success")
                            {
                                // txnType holds a JSON array; each element becomes one wallet
                                // product. The fields are emptied for each element, so a key
                                // missing from one element is left empty.
                                foreach (var item2 in JArray.Parse(obj["txnType"].ToString()))
                                {
                                    // An element that is not a JSON object throws
                                    // InvalidCastException here, which the catch turns into a
                                    // false result.
                                    JObject obj2 = (JObject)item2;
                                    code = name = description = category = key = photo = string.Empty;

                                    foreach (var entry in obj2)
                                    {
                                        string strKey = entry.Key;
                                        string stringValue = entry.Value.ToString();

                                        if (strKey == "code")
                                            code = stringValue;
                                        else if (strKey == "name")
                                            name = stringValue;
                                        else if (strKey == "desc")
                                            description = stringValue;
                                        else if (strKey == "category")
                                            category = stringValue;
                                        else if (strKey == "key")
                                            key = stringValue;
                                        else if (strKey == "photo")
                                            photo = stringValue;
                                    }

                                    AddToEwalletDic(vellaNixCore.vellaNixCore.dicWallet,
                                            code,
                                            name,
                                            description,
                                            category,
                                            key,
                                            photo);
                                }

                                // True even if txnType held no elements and nothing was added.
                                return true;
                            }
                            else
                            {
                                // If txnErr is absent this throws, and strErr becomes the
                                // exception message from the catch.
                                strErr = obj["txnErr"].ToString();
                                return false;
                            }
                        }
                        else
                        {
                            strErr = "Invalid string format.";
                            return false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    strErr = ex.Message;
                    return false;
                }

                // Reached only when the array has no elements, e.g. an empty reply turned into
                // "[]".
                strErr = "Fail to parse wallet list.";
                return false;
            }
        }

        /// <summary>
        /// Pipe-format reader: records follow the "data:;" marker, separated by ';', with fields
        /// separated by '|'. Any reply starting with "Done" returns true, even when no record is
        /// added.
        /// </summary>
        bool trParseForWalletReturn(string strInfo)
        {
            if (strInfo.StartsWith("Done"))
            {
                string[] outData = strInfo.Split(new string[] { "data:;" }, StringSplitOptions.None);
                string[] arrData = new string[] { };

                if (outData.Count() > 1 && outData[1].Length > 0)
                {
                    foreach (string item in outData[1].Split(';'))
                    {
                        arrData = item.Split('|');

                        // Shorter records are skipped. In "x|y|C1|Name|Desc|Type|Key|Img" fields 2
                        // to 7 give code C1 through the image text; fields 0 and 1 are ignored.
                        if (arrData.Count() >= 8)
                        {
                            var code = string.Empty;
                            var name = string.Empty;
                            var description = string.Empty;
                            var type = string.Empty;
                            var key = string.Empty;
                            var strImg = string.Empty;

                            code = arrData[2];
                            name = arrData[3];
                            description = arrData[4];
                            type = arrData[5];
                            key = arrData[6];
                            strImg = arrData[7];

                            AddToEwalletDic(vellaNixCore.vellaNixCore.dicWallet,
                                    code,
                                    name,
                                    description,
                                    type,
                                    key,
                                    strImg);
                        }
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds one clsG1Wallet and stores it under its code; a code already present is left
        /// untouched, so duplicates are dropped and the first wins.
        /// </summary>
        static void AddToEwalletDic(Dictionary<string, clsG1Wallet> ewallet,
            string id,
            string name,
            string description,
            string type,
            string key,
            string strImg)
        {
            ImageSource img;

            // Images that fail the Base64 check fall back to the placeholder image, so every entry
            // gets an image. Decoding happens inside the lambda, each time the stream is
            // requested.
            if (vellaNixCore.vellaNixCore.trBase64Check(strImg))
                img = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(strImg)));
            else
                img = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(braviNexClass.strImageNotFound)));

            clsG1Wallet eWallet = new clsG1Wallet()
            {
                strCode = id,
                strName = name,
                strDesc = description,
                strCategory = type,
                strKey = key,
                Image = img
            };

            if (!ewallet.ContainsKey(eWallet.strCode))
            {
                ewallet.Add(eWallet.strCode, eWallet);
            }
        }

        /// <summary>
        /// Runs when the user taps a product: validates the amount, sends the pay request, then
        /// clears the selection.
        /// </summary>
        async void trEwalletCV_SelectionChanged(System.Object sender, Xamarin.Forms.SelectionChangedEventArgs e)
        {
            var currentSelection = e.CurrentSelection.FirstOrDefault() as clsG1Wallet;

            // Also hit when the selection is cleared below, since that raises this event again
            // with no current item.
            if (currentSelection == null)
                return;

            var strAmount = trAmountET.Text;
            var strRemark = trReferenceET.Text;

            double dAmount;
            // Only positive numbers are accepted. The amount is reformatted to two decimals, so
            // "5" becomes "5.00" and "12.345" becomes "12.35". Parsing uses the device culture;
            // the amount sent always has a '.' decimal point.
            if (!string.IsNullOrEmpty(strAmount) &&
                double.TryParse(strAmount, out dAmount)
                && dAmount > 0)
            {
                strAmount = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.00}", dAmount);
                await trPerformTransaction(currentSelection, strAmount, strRemark);
            }
            else
            {
                braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, AppResources.AppResources.InvalidAmount));
            }
            // Clearing the selection lets the same product be tapped again to start another
            // payment.
            try
            {
                if (trEwalletCV.SelectedItem != null)
                    trEwalletCV.SelectedItem = null;
            }
            catch (Exception ex) { };
        }

        /// <summary>
        /// Sends a pay request for one product and moves to the QR page only when the server
        /// reports txnRes "Success".
        /// </summary>
        async Task trPerformTransaction(clsG1Wallet wallet, string strTranAmount, string strRemark)
        {
            string strReturn = string.Empty;

            var loadAlert = braviNexClass.trShowInteractive(braviNexClass.trShowLoadingAlert(AppResources.AppResources.ProcessingTransaction, ""));

            strAction = "mercEpayTransCtrl";
            strRef3 = trPreparePostData(wallet, "pay", strTranAmount, trReferenceET.Text);
            strRef3 = trEncodeToBase64(strRef3);

            await Task.Run(async () =>
            {
                strReturn = await vellaNixCore.vellaNixCore.trSendToG1Server(15);
            });

            // A reply that does not parse gives a generic failure alert; a parsed non-success
            // reply shows its own txnRes as the title and txnErr as the message.
            if (trParseForTransactionReturn(strReturn, out clsTransactionInfo transInfo))
            {
                if (transInfo.txnRes == "Success")
                {
                    // Set before navigation so the flag is already true when EwalletQRPage is
                    // created.
                    isTransactionStart = true;
                    await Navigation.PushAsync(new EwalletQRPage(transInfo, wallet));
                }
                else
                {
                    braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(transInfo.txnRes, transInfo.txnErr));
                }
            }
            else
            {
                braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, AppResources.AppResources.TransactionFail));
            }

            // Disposed after the QR page push has been awaited, or after the error alert is shown.
            loadAlert.Dispose();
        }

        /// <summary>
        /// The strAction parameter hides the static field of the same name and only fills txnAct.
        /// All values except the remark are inserted without JSON escaping.
        /// </summary>
        string trPreparePostData(clsG1Wallet wallet, string strAction, string strAmount, string strRemark)
        {
            List<string> strTempList = new List<string>();
            strTempList.Add("\"format\":\"json\"");
            strTempList.Add("\"txnAct\":\"" + strAction + "\"");
            strTempList.Add("\"txnService\":\"e-wallet qr\"");

            // Same order id derivation as the download request: "M123" gives "123".
            string strOrderID = vellaNixCore.vellaNixCore.trGetOrderId(strMercId.Replace("M", ""));

            strTempList.Add("\"ordId\":\"" + strOrderID + "\"");
            strTempList.Add("\"g1McCode\":\"" + strCCode + "\"");
            strTempList.Add("\"g1Mid\":\"" + strMercId + "\"");
            // Product name and code joined for display, e.g. "Wallet (C1)".
            strTempList.Add("\"txnType\":\"" + wallet.strName + " (" + wallet.strCode + ")\"");
            strTempList.Add("\"proCode\":\"" + wallet.strCode + "\"");
            strTempList.Add("\"proName\":\"" + wallet.strName + "\"");
            strTempList.Add("\"proKey\":\"" + wallet.strKey + "\"");
            strTempList.Add("\"txnAmount\":\"" + strAmount + "\"");

            // The remark field is omitted entirely when it is empty or null. It is the one value
            // typed by the user, so it goes in as an escaped JSON string.
            if (!string.IsNullOrEmpty(strRemark))
            {
                strTempList.Add("\"remark\":" + JsonConvert.ToString(strRemark));
            }

            return "{" + String.Join(",", strTempList) + "}";
        }

        /// <summary>
        /// Return is never null for callers: it holds the parsed object, or an empty
        /// clsTransactionInfo when parsing fails.
        /// </summary>
        bool trParseForTransactionReturn(string strInput, out clsTransactionInfo Return)
        {
            Return = new clsTransactionInfo();

            // Replies starting with "Error" are treated as failures without attempting to parse
            // them.
            if (strInput.StartsWith("Error"))
            {
                return false;
            }
            else
            {
                try
                {
                    // An empty reply deserializes to null: it counts as a failed parse.
                    var parsed = JsonConvert.DeserializeObject<clsTransactionInfo>(strInput);
                    Return = parsed ?? Return;
                    return parsed != null;
                }
                catch (Exception ex)
                {
                    // Malformed JSON lands here and leaves Return as the empty object created at
                    // the start.
                    return false;
                }
            }
        }
    }
}
