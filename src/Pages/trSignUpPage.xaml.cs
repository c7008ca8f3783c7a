/*
 * Builds a sign-up form page that collects personal details and an optional, collapsible address
 * section, checks the required fields, and submits them through shared static fields on
 * vellaNixCore. The constructor wires Completed handlers so that pressing return moves focus from
 * one entry to the next. It also attaches a tap handler that shows or hides the optional section.
 * Tapping the sign-up button checks connectivity through DataPollingPage, then runs
 * trCheckVariable; only a result starting with the localized Done string leads to trSignUpProfile.
 * That method loads a default profile, overwrites the request fields, sends them off the UI thread
 * while a loading alert shows, and then shows a success or error alert.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

using InteractiveAlert;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Messaging;

using mivanor.Pages.Nav;

using vellaNixCore;

using ZXing.Net.Mobile.Forms;

using FFImageLoading.Forms;

using Plugin.Share;

namespace mivanor.Pages
{
    using vellaNixCore = global::vellaNixCore.vellaNixCore;
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class trSignUpPage : ContentPage
	{
        public trSignUpPage()
		{
			InitializeComponent();

            // trInitForm runs after InitializeComponent because it colors the XAML-named controls,
            // which exist only after that call.
            trInitForm();

            // Each Completed handler hands focus to the next entry, and the last entry of each
            // group unfocuses itself to end the chain.
            trFirstNameET.Completed += (e, i) => { trLastNameET.Focus(); };

            trLastNameET.Completed += (e, i) => { trICET.Focus(); };

            trICET.Completed += (e, i) => { trPhoneET.Focus(); };

            trPhoneET.Completed += (e, i) => { trEmailET.Focus(); };

            trEmailET.Completed += (e, i) => { trEmailET.Unfocus(); };

			TapGestureRecognizer tapOptional = new TapGestureRecognizer();
            tapOptional.Tapped += Optional_Tapped;
            trOptionalST.GestureRecognizers.Add(tapOptional);

            trAdd1ET.Completed += (e, i) => { trAdd2ET.Focus(); };

            trAdd2ET.Completed += (e, i) => { trPostcodeET.Focus(); };

            trPostcodeET.Completed += (e, i) => { trStateET.Focus(); };

            trStateET.Completed += (e, i) => { trCountryET.Focus(); };

            trCountryET.Completed += (e, i) => { trCountryET.Unfocus(); };

            // The optional section starts collapsed with the down arrow shown; Optional_Tapped
            // uses trOptionalSL.IsVisible as its only flag for deciding which way to toggle.
            trOptionalDownIV.IsVisible = true;
            trOptionalUpIV.IsVisible = false;
            trOptionalSL.IsVisible = false;

            trSignUpBut.Clicked += TrSignUpBut_Clicked;

		}

        void trInitForm()
		{
            // On Android the two frames get an explicit white background, while other platforms
            // keep what the XAML sets.
            if (Device.RuntimePlatform == Device.Android)
            {
                trPersonalInfoF.BackgroundColor = Color.White;
                trOptionalF.BackgroundColor = Color.White;
            }

            // Each tinted element takes its color from the app-wide hex string App.strBarColor, so
            // changing that value restyles the labels, entries and button together.
            trPersonalInfoLB.TextColor = Color.FromHex(App.strBarColor);
            trAdditionalInfoLB.TextColor = Color.FromHex(App.strBarColor);

            trSignUpBut.BackgroundColor = Color.FromHex(App.strBarColor);

            trFirstNameET.TextColor = Color.FromHex(App.strBarColor);
            trLastNameET.TextColor = Color.FromHex(App.strBarColor);
            trICET.TextColor = Color.FromHex(App.strBarColor);
            trPhoneET.TextColor = Color.FromHex(App.strBarColor);
            trEmailET.TextColor = Color.FromHex(App.strBarColor);

            trAdd1ET.TextColor = Color.FromHex(App.strBarColor);
            trAdd2ET.TextColor = Color.FromHex(App.strBarColor);
            trPostcodeET.TextColor = Color.FromHex(App.strBarColor);

            trAdditionalInfoLB.TextColor = Color.FromHex(App.strBarColor);

            trAdditionalInfoLB.TextColor = Color.FromHex(App.strBarColor);
        }

        /// <summary>
        /// Wraps a new MainPage in a new NavigationPage styled with the same bar color and pushes
        /// it modally, without awaiting the push.
        /// </summary>
        void TrHomeIV_Clicked(object sender, System.EventArgs e)
		{
            var mainNavPage = new NavigationPage(new MainPage())
            {
                BarBackgroundColor = Color.FromHex(App.strBarColor),
                BarTextColor = Color.White
            };

            Navigation.PushModalAsync(mainNavPage);
        }

        /// <summary>
        /// Toggles the optional address section and swaps the arrow images, so the visible arrow
        /// matches the section's state.
        /// </summary>
        void Optional_Tapped(object sender, System.EventArgs e)
		{
            if (!trOptionalSL.IsVisible)
			{
                trOptionalDownIV.IsVisible = false;
                trOptionalUpIV.IsVisible = true;
                trOptionalSL.IsVisible = true;
			}
			else
			{
                trOptionalDownIV.IsVisible = true;
                trOptionalUpIV.IsVisible = false;
                trOptionalSL.IsVisible = false;
            }
		}

        /// <summary>
        /// Checks the required fields in order and stops at the first failure: it focuses that
        /// entry and returns a localized "Error : ... &lt;field&gt;" message. When every check
        /// passes it returns the localized Done string, which the caller tests with StartsWith.
        /// </summary>
        String trCheckVariable()
		{
            string strReturn = string.Empty;

            if (trFirstNameET.Text.Length <= 0)
			{
                trFirstNameET.Focus();
                strReturn = AppResources.AppResources.Error + " : " + AppResources.AppResources.PleaseInputValid + " " + AppResources.AppResources.FirstName;
            }
            else if (trLastNameET.Text.Length <= 0)
			{
                trLastNameET.Focus();
                strReturn = AppResources.AppResources.Error + " : " + AppResources.AppResources.PleaseInputValid + " " + AppResources.AppResources.LastName;
            }
            else if (trICET.Text.Length <= 0)
			{
                trICET.Focus();
                strReturn = AppResources.AppResources.Error + " : " + AppResources.AppResources.PleaseInputValid + " " + AppResources.AppResources.ICNo;
            }
            else if (trPhoneET.Text.Length <= 8)
			{
                trPhoneET.Focus();
                strReturn = AppResources.AppResources.Error + " : " + AppResources.AppResources.PleaseInputValid + " " + AppResources.AppResources.Phone;
            }
            else if (trEmailET.Text.Length <= 0)
			{
                trEmailET.Focus();
                strReturn = AppResources.AppResources.Error + " : " + AppResources.AppResources.PleaseInputValid + " " + AppResources.AppResources.Email;
            }
            else
            {
                strReturn = AppResources.AppResources.Done;
            }

            return strReturn;
        }

        private void TrSignUpBut_Clicked(object sender, System.EventArgs e)
        {
            // The connectivity check comes first, so validation and its focus changes happen only
            // when online.
            if (DataPollingPage.GetInstance().IsOnline())
            {
                string strReturn = trCheckVariable();

                if (strReturn.StartsWith(AppResources.AppResources.Done))
                {
                    trSignUpProfile();
                }
                else
                {
                    braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, strReturn));
                }
            }
            else
            {
                braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, AppResources.AppResources.DataConnection));
            }
        }

        /// <summary>
        /// This method is async void and the click handler calls it without awaiting, so exceptions
        /// thrown here do not return to the caller.
        /// </summary>
        async void trSignUpProfile()
        {
            // The default profile is loaded before the fields are assigned, so the assignments
            // below replace any values it set.
            vellaNixCore.trLoadDefaultG1Profile();

            string strReturn = string.Empty;
            vellaNixCore.strAction = "mercCreateAgentProfile";
            vellaNixCore.strCCode = "YOUR_COMPANY_CODE";
            vellaNixCore.strMercId = "YOUR_MERCHANT_ID";
            vellaNixCore.strMercHid = "YOUR_MERCHANT_HID";
            vellaNixCore.strMethod = "merc_midhid";

            vellaNixCore.strNameFirst = trFirstNameET.Text;
            vellaNixCore.strNameLast = trLastNameET.Text;
            vellaNixCore.strAgentIc = trICET.Text;
            vellaNixCore.strHp1 = trPhoneET.Text;
            vellaNixCore.strEmail = trEmailET.Text;

            vellaNixCore.strAddLine1 = trAdd1ET.Text;
            vellaNixCore.strAddLine2 = trAdd2ET.Text;
            vellaNixCore.strPostCode = trPostcodeET.Text;
            vellaNixCore.strState = trStateET.Text;
            vellaNixCore.strCountry = trCountryET.Text;

            vellaNixCore.strRemark = "";

            var alertcfgDoing = braviNexClass.trShowLoadingAlert(AppResources.AppResources.CreatingUserProfile, "");
            var alert = braviNexClass.trShowInteractive(alertcfgDoing);

            // The send runs on a thread-pool task so the UI thread stays free to show the loading
            // alert; strReturn is captured by the lambda and read only after the await completes.
            await Task.Run(async () =>
            {
                strReturn = await vellaNixCore.trSendToG1Server(15);
            });

            // The loading alert is dismissed before any result alert appears.
            alert.Dispose();

            // Success means the reply contains the localized Done text. In that case strUserPass
            // is copied from strAgentPass, and pressing OK on the success alert pops this page.
            if (strReturn.Contains(AppResources.AppResources.Done))
            {
                vellaNixCore.strUserPass = vellaNixCore.strAgentPass;

                var alertcfgSucc = braviNexClass.trShowSuccessAlert(AppResources.AppResources.Succeed, strReturn);
                braviNexClass.trShowInteractive(alertcfgSucc);

                alertcfgSucc.OkButton.Action += () =>
                {
                    Navigation.PopAsync();
                };
            }
            else if (strReturn.Contains(AppResources.AppResources.Error))
            {
                // A reply that contains neither Done nor Error produces no alert. An error reply
                // is shown to the user unchanged in an error alert.
                if (strReturn.StartsWith(AppResources.AppResources.NotInfoUpdate))
                {
                    braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, strReturn));
                }
                else
                {
                    braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, strReturn));
                }
            }
            
        }

    }
}
