/*
 * Shows the QR code for an e-wallet transaction, lets the user save it as a screenshot and then
 * open the matching wallet app, and asks the server for the transaction's status. The constructor
 * stores the transaction and wallet, which later steps read, and fills the image and labels from
 * the transaction info. A status check builds a JSON request with trPreparePostData,
 * base64-encodes it into vellaNixCore.vellaNixCore.strRef3, sends it on a worker task and parses
 * the reply with trParseForCheckReturn. The proceed button saves the screenshot until a check
 * reports Success; it then reads Done and opens the main page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using mivanor.Class;

namespace mivanor.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EwalletQRPage : ContentPage
    {
        /// <summary>
        /// Set once in the constructor; PrintScreenQR reads its strName to choose which wallet app
        /// to open.
        /// </summary>
        clsG1Wallet _wallet;
        /// <summary>
        /// Transaction shown on this page; its ordId is sent as optId in the status request.
        /// </summary>
        clsTransactionInfo _info;

        /// <summary>
        /// Each new page replaces this, so GetInstance returns the page constructed most recently.
        /// </summary>
        static EwalletQRPage _instance;

        /// <summary>
        /// Android package names passed to IOpenApp.OpenExternalApp, one per wallet handled in
        /// PrintScreenQR.
        /// </summary>
        string BoostAppDroid  = "my.com.myboost";
        string GoodKreditAppDroid  = "com.goodkredit.malaysia";
        string TouchNGoAppDroid    = "my.com.tngdigital.ewallet";
        string KiplePayAppDroid    = "com.mobi.wallet";
        string MCashAppDroid       = "app.mcash.my";
        string WechatAppDroid      = "com.tencent.mm";
        string AlipayAppDroid      = "com.eg.android.AlipayGphoneRC";
        string MaybankQRAppDroid   = "my.com.maybank2u.m2umobile";  
        /// <summary>
        /// iOS store links opened through Launcher.OpenAsync, paired one to one with the Android
        /// names above.
        /// </summary>
        string BoostAppIOS = "itms-apps://itunes.apple.com/app/id1235987570";
        string GoodKreditAppIOS = "itms-apps://itunes.apple.com/us/app/goodkredit-malaysia/id1363879137";
        string TouchNGoAppIOS = "itms-apps://itunes.apple.com/us/app/touch-n-go-ewallet/id1344696702";
        string KiplePayAppIOS = "itms-apps://itunes.apple.com/us/app/kiplepay/id1179736397";
        string MCashAppIOS = "itms-apps://itunes.apple.com/us/app/mymcash/id1094663042";
        string WechatAppIOS = "itms-apps://itunes.apple.com/us/app/wechat/id414478124";
        string AlipayAppIOS = "itms-apps://itunes.apple.com/us/app/alipay-simplify-your-life/id333206289";
        string MaybankQRAppIOS = "itms-apps://itunes.apple.com/app/maybank-my/id1192180092";
        
        public EwalletQRPage (clsTransactionInfo info, clsG1Wallet wallet)
		{
			InitializeComponent ();

            _instance = this;
            _wallet = wallet;
            _info = info;
            Uri uri;
            // TryCreate with UriKind.Absolute succeeds only for a full absolute URI; any other
            // txnQr, including null or an empty string, falls back to the built-in placeholder
            // image.
            bool IsValidImg = Uri.TryCreate(info.txnQr, UriKind.Absolute, out uri);
            try
            {


                if (IsValidImg)
                {
                    trQrIV.Source = ImageSource.FromUri(uri);
                }

                else
                {
                    // The decode runs inside the factory, so each time the image asks for a stream
                    // it gets a fresh MemoryStream.
                    trQrIV.Source = ImageSource.FromStream(() =>
                    {
                        var img = Convert.FromBase64String(braviNexClass.strImageNotFound);
                        return new MemoryStream(img);
                    });
                }
            }
            catch { }

            trStatusTV.Text = info.txnStatus;
            // Currency and amount are joined with one space, e.g. txnCurr "MYR" and txnAmount
            // "10.00" give "MYR 10.00".
            trAmountTV.Text = info.txnCurr + " " + info.txnAmount;
            trReferenceTV.Text = info.txnId;

        }
        /// <summary>
        /// Lets other code reach the page, for example to start a status check; it returns null
        /// until a page has been constructed.
        /// </summary>
        public static EwalletQRPage GetInstance()
        {
            return _instance;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        void trCheckBut_Clicked(object sender, System.EventArgs e)
        {
            trCheckForTransactionStatus();
        }

        /// <summary>
        /// Being async void, this returns to the caller at the first await; the alerts and label
        /// updates run afterwards on the calling context.
        /// </summary>
        public async void trCheckForTransactionStatus()
        {

            string strReturn = string.Empty;
            // The loading alert stays up until the Dispose at the end, so the result alert appears
            // before it closes.
            var loadAlert = braviNexClass.trShowInteractive(braviNexClass.trShowLoadingAlert(AppResources.AppResources.CheckingTransaction, ""));
                 
            // The action and request data are set on static members of vellaNixCore.vellaNixCore,
            // and trSendToG1Server is given only a number, so these assignments have to come
            // before the send.
            vellaNixCore.vellaNixCore.strAction = "mercEpayTransCtrl";
            vellaNixCore.vellaNixCore.trGetOrderId(vellaNixCore.vellaNixCore.strMercId.Replace("M", ""));

            // The JSON built for action "check" is replaced in the same field by its base64 form.
            vellaNixCore.vellaNixCore.strRef3 = trPreparePostData(_info, _wallet, "check");
            vellaNixCore.vellaNixCore.strRef3 = vellaNixCore.vellaNixCore.trEncodeToBase64(vellaNixCore.vellaNixCore.strRef3);



            // The send runs on a thread-pool task and its reply is copied into strReturn; awaiting
            // that task brings execution back before the reply is parsed.
            await System.Threading.Tasks.Task.Run(async () =>
            {
                strReturn = await vellaNixCore.vellaNixCore.trSendToG1Server(15);
            });

            clsTransactionInfo return_info = new clsTransactionInfo();
            // A failed parse, such as an Error or empty reply, shows the generic failure alert; a
            // parsed reply whose txnRes is anything but exactly "Success" (case-sensitive) is
            // reported as pending.
            if (trParseForCheckReturn(strReturn, out return_info))
            {
                if (return_info.txnRes == "Success")
                {

                    braviNexClass.trShowInteractive(braviNexClass.trShowSuccessAlert(return_info.txnRes, ""));

                    trStatusTV.Text = return_info.txnRes;

                    // Relabeling the button to Done switches trProceedBut_Clicked from saving the
                    // QR to leaving the page.
                    trProceedBut.Text = "Done";


                    // EwalletPage's static flag is cleared only on a successful result.
                    EwalletPage.isTransactionStart = false;

                } else
                {
                    braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert( "Transaction Pending", ""));
                }
            }
            else
            {
                braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, AppResources.AppResources.TransactionFail));
            }

            loadAlert.Dispose();        

    }
        /// <summary>
        /// Builds the JSON object by joining key:value pieces with commas inside braces, e.g.
        /// strAction "check" yields {"format":"json","txnAct":"check",...}.
        /// </summary>
        string trPreparePostData(clsTransactionInfo info, clsG1Wallet wallet, string strAction)
        {
            List<string> optJson = new List<string>();
            optJson.Add("\"format\":\"json\"");
            optJson.Add("\"txnAct\":\"" + strAction + "\"");
            optJson.Add("\"txnService\":\"e-wallet qr\"");

            // The merchant id with every "M" removed is passed to trGetOrderId, e.g. "M123"
            // becomes "123".
            string strOrdId = vellaNixCore.vellaNixCore.trGetOrderId(vellaNixCore.vellaNixCore.strMercId.Replace("M", ""));

            optJson.Add("\"ordId\":\"" + strOrdId + "\"");
            optJson.Add("\"g1McCode\":\"" + vellaNixCore.vellaNixCore.strCCode + "\"");
            optJson.Add("\"g1Mid\":\"" + vellaNixCore.vellaNixCore.strMercId + "\"");
            optJson.Add("\"optId\":\"" + info.ordId + "\"");

            return "{" + string.Join(",", optJson) + "}";
        }


        /// <summary>
        /// Returns false when the reply begins with "Error", is empty or cannot be deserialized. Return then
        /// keeps an empty clsTransactionInfo.
        /// </summary>
        bool trParseForCheckReturn(string strInput, out clsTransactionInfo Return)
        {
            Return = new clsTransactionInfo();
            if (!strInput.StartsWith("Error"))
            {
                try
                {
                    // An empty reply deserializes to null: it counts as a failed parse.
                    var parsed = JsonConvert.DeserializeObject<clsTransactionInfo>(strInput);
                    Return = parsed ?? Return;
                    return parsed != null;
                }
                catch (Exception err)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The button text serves as the state: it reads "Done" only after a check has returned
        /// Success.
        /// </summary>
        void trProceedBut_Clicked(object sender, System.EventArgs e)
        {
            if (trProceedBut.Text == "Done")
            {

                // Opens the main page modally inside a NavigationPage using the app's bar color;
                // the push is not awaited.
                Navigation.PushModalAsync(new NavigationPage(new mivanor.Pages.Nav.MainPage()) { BarBackgroundColor = Color.FromHex(App.strBarColor), BarTextColor = Color.White } );
                return;
            }
            PrintScreenQR();
        }

        /// <summary>
        /// Captures the screen through IScreenshotService, shows a saved alert, and attaches to its
        /// OK button an action that opens the wallet app whose name prefix matches the wallet.
        /// </summary>
        void PrintScreenQR()
        {
            // Copied to a local so the OK action uses the name read here, when the alert is shown.
            string strWallet = _wallet.strName;
            try
            {
                DependencyService.Get<mivanor.Interface.IScreenshotService>().Capture();
                var config = braviNexClass.trShowSuccessAlert(AppResources.AppResources.Saved, AppResources.AppResources.QRCodeSaved);


                braviNexClass.trShowInteractive(config);
                // The prefixes are tested in order, so the first match wins, and a name that
                // matches none opens nothing.
                config.OkButton.Action += () =>
                {
                    if (strWallet.StartsWith("Boost"))
                    {
                        // Only iOS and Android are handled; on any other platform this switch does
                        // nothing.
                        switch(Device.RuntimePlatform){
                            case Device.iOS:
                                Launcher.OpenAsync(new Uri(BoostAppIOS));
                                break;
                            case Device.Android:
                                DependencyService.Get<mivanor.Interface.IOpenApp>().OpenExternalApp(BoostAppDroid);
                                break;
                        }
                    }
                    else if(strWallet.StartsWith("Touch & Go"))
                    {
                        switch (Device.RuntimePlatform)
                        {
                            case Device.iOS:
                                Launcher.OpenAsync(new Uri(TouchNGoAppIOS));
                                break;
                            case Device.Android:
                                DependencyService.Get<mivanor.Interface.IOpenApp>().OpenExternalApp(TouchNGoAppDroid);
                                break;
                        }
                    }
                    else if (strWallet.StartsWith("Kiplepay"))
                    {
                        switch (Device.RuntimePlatform)
                        {
                            case Device.iOS:
                                Launcher.OpenAsync(new Uri(KiplePayAppIOS));
                                break;
                            case Device.Android:
                                DependencyService.Get<mivanor.Interface.IOpenApp>().OpenExternalApp(KiplePayAppDroid);
                                break;
                        }
                    }
                    else if (strWallet.StartsWith("MCash"))
                    {

                        switch (Device.RuntimePlatform)
                        {
                            case Device.iOS:
                                Launcher.OpenAsync(new Uri(MCashAppIOS));
                                break;
                            case Device.Android:
                                DependencyService.Get<mivanor.Interface.IOpenApp>().OpenExternalApp(MCashAppDroid);
                                break;
                        }
                    }
                    else if (strWallet.StartsWith("WeChat"))
                    {
                        switch (Device.RuntimePlatform)
                        {
                            case Device.iOS:
                                Launcher.OpenAsync(new Uri(WechatAppIOS));
                                break;
                            case Device.Android:
                                DependencyService.Get<mivanor.Interface.IOpenApp>().OpenExternalApp(WechatAppDroid);
                                break;
                        }
                    }
                    else if (strWallet.StartsWith("Alipay"))
                    {
                        switch (Device.RuntimePlatform)
                        {
                            case Device.iOS:
                                Launcher.OpenAsync(new Uri(AlipayAppIOS));
                                break;
                            case Device.Android:
                                DependencyService.Get<mivanor.Interface.IOpenApp>().OpenExternalApp(AlipayAppDroid);
                                break;
                        }
                    }
                    else if (strWallet.StartsWith("Maybank"))
                    {

                        switch (Device.RuntimePlatform)
                        {
                            case Device.iOS:
                                Launcher.OpenAsync(new Uri(MaybankQRAppIOS));
                                break;
                            case Device.Android:
                                DependencyService.Get<mivanor.Interface.IOpenApp>().OpenExternalApp(MaybankQRAppDroid);
                                break;
                        }
                    }
                };
            }
            catch(Exception e){
                // Exceptions from the capture or the alert setup are shown with their message;
                // exceptions thrown later inside the OK action are not caught here.
                braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, e.Message));

            }

        }
	}
}
