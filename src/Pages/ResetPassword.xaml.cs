/*
 * Collects an email address and sends a password-reset request to the server. Submitting first
 * checks connectivity, then trCheckVariable, which returns the Done resource text when the email
 * field is filled or an error message otherwise. On Done, trSubmitToReset writes the request into
 * static fields of vellaNixCore, sends it on a background task while a loading alert shows, and
 * then reports success or the server's error. The home button pops this page off the navigation
 * stack.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using vellaNixCore;
using mivanor.AppResources;
using Plugin.Connectivity;
using InteractiveAlert;

namespace mivanor.Pages
{
    using vellaNixCore = global::vellaNixCore.vellaNixCore;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResetPassword : ContentPage
    {
        public ResetPassword()
        {
            InitializeComponent();
            // Runs after InitializeComponent because the controls it colours exist only once the
            // XAML is loaded.
            trInitForm();
		}

        //---------- Processing ----------------------
        //--------------------------------------------
        private void trInitForm()
        {
            // Only Android gives the info frame a white background; other platforms keep the XAML
            // colour.
            if (Device.RuntimePlatform == Device.Android)
            {
                trInfoF.BackgroundColor = Color.White;
            }

            trSubmitBtn.BackgroundColor = Color.FromHex(App.strBarColor);
            trEmailET.TextColor = Color.FromHex(App.strBarColor);
        }
        private string trCheckVariable()
        {
            string strMSG = string.Empty;

            // Only emptiness is checked, so any non-blank text, even one that is not an email,
            // passes.
            if (trEmailET.Text.Length <= 0)
            {
                trEmailET.Focus();
                strMSG = AppResources.AppResources.Error + " : " + AppResources.AppResources.PleaseInputValid + " " + AppResources.AppResources.Email;
            }
            else
            {
                // The Done text is the success signal; the caller tests StartsWith(Done), so an
                // error message must never begin with that text.
                return AppResources.AppResources.Done;
            }
            return strMSG;
        }

        //---------- Events --------------------------
        //--------------------------------------------
        private async void TrHomeIV_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
        private async void TrSubmitBtn_Clicked(object sender, EventArgs e)
        {
            // When offline, the field is not checked and a data-connection error is shown instead.
            if (DataPollingPage.GetInstance().IsOnline())
            {
                var strCheck = trCheckVariable();
                if (strCheck.StartsWith(AppResources.AppResources.Done))
                    await (trSubmitToReset());
                else
                    braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, strCheck));
            }
            else
                braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, AppResources.AppResources.DataConnection));

        }
        private async Task trSubmitToReset()
        {
            // The request fields below are assigned after the default profile is loaded, on shared
            // static state read by trSendToG1Server.
            vellaNixCore.trLoadDefaultG1Profile();

            var strReturn = string.Empty;
            vellaNixCore.strAction = "custReqResetPass";
            vellaNixCore.strCCode = "G0001";
            vellaNixCore.strMethod = "uidpass";
            vellaNixCore.strRemark = "";
            vellaNixCore.strPItem = "";
            vellaNixCore.strEmail = trEmailET.Text;

            var alertConfig = braviNexClass.trShowLoadingAlert(AppResources.AppResources.SubmitResetPass, "");
            var alert = braviNexClass.trShowInteractive(alertConfig);

            // The send runs off the UI thread while the loading alert stays visible, and the alert
            // is closed once it returns.
            await Task.Run(async () =>
            {
                strReturn = await vellaNixCore.trSendToG1Server(15);
            });
            alert.Dispose();

            // Done is tested before Error, so a reply containing both counts as success, and a
            // reply containing neither shows no alert.
            if (strReturn.Contains(AppResources.AppResources.Done))
            {
                alertConfig = braviNexClass.trShowSuccessAlert(AppResources.AppResources.Succeed, AppResources.AppResources.RequestSubmit);
                braviNexClass.trShowInteractive(alertConfig);
            }
            else if (strReturn.Contains(AppResources.AppResources.Error))
            {
                alertConfig = braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, strReturn);
                braviNexClass.trShowInteractive(alertConfig);
            }
        }
    }
}
