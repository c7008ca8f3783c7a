/*
 * Shows a payment web view whose address depends on the constructor argument. The value "auto"
 * loads a query URL built from merchant, user and transaction values in static fields of other
 * classes. Any other value loads a fixed payment URL. Every query value is percent-encoded before
 * the parameters are joined, and the static fields are read once, when the page is constructed.
 */
using Plugin.Toast;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mivanor.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentPage : ContentPage
    {
        public PaymentPage(string strOpt)
        {
            InitializeComponent();
            // The comparison is ordinal and case-sensitive, so "Auto" or null take the manual
            // path.
            if (strOpt == "auto")
            {
                DisplayWebView_Auto();
            }
            else
            {
                DisplayWebView_Manual();
            }
        }
        private async void DisplayWebView_Manual()
        {
            trPaymentWV.Source = vellaNixCore.vellaNixCore.strUrlPayment;
        }
        private async void DisplayWebView_Auto()
        {
            trPaymentWV.Source = trGetUrl();
        }
        public string trGetUrl()
        {
            string qString = string.Empty;
            List<string> qStrings = new List<string>();
            string strBaseUrl = vellaNixCore.vellaNixCore.strUrlPaymentCGI;
            qStrings.Add("mId=" + trEncode(vellaNixCore.vellaNixCore.strMercId));
            qStrings.Add("mCode=" + trEncode(vellaNixCore.vellaNixCore.strCCode));
            qStrings.Add("mKey=" + trEncode(vellaNixCore.vellaNixCore.strMercHid));
            qStrings.Add("uId=" + trEncode(vellaNixCore.vellaNixCore.strUserId));
            qStrings.Add("uCode=" + trEncode(vellaNixCore.vellaNixCore.strCCode));

            qStrings.Add("pTxnType=" + trEncode(mivanor.Class.g1Gateway.strTxnType));
            qStrings.Add("pTxnAmt=" + trEncode(mivanor.Class.g1Gateway.strTxnAmount));
            qStrings.Add("pOrderId=" + trEncode(mivanor.Class.g1Gateway.strTxnOrderRef));
            qStrings.Add("pDesc=" + trEncode(mivanor.Class.g1Gateway.strTxnOrderDesc));
            qStrings.Add("pCustName=" + trEncode(mivanor.Class.g1Gateway.strTxnName));
            qStrings.Add("pCustEmail=" + trEncode(mivanor.Class.g1Gateway.strTxnEmail));
            qStrings.Add("pCustPhone=" + trEncode(mivanor.Class.g1Gateway.strTxnPhone));
            // Parameters are joined with & in the order added, e.g. mId=a&mCode=b, with no
            // trailing separator.
            qString = String.Join("&", qStrings);

            return strBaseUrl + "?" + qString;
        }

        private static string trEncode(object objValue)
        {
            // Convert.ToString turns null into an empty string. Escaping turns a space into %20
            // and also encodes & and =, so a value cannot split or add parameters.
            return Uri.EscapeDataString(Convert.ToString(objValue) ?? string.Empty);
        }

        private void trPaymentWV_Navigated(object sender, WebNavigatedEventArgs e)
        {
        }
    }
}
