/*
 * Shows the signed-in agent's profile in entry fields, lets the user edit and save it, and offers
 * a password change and logout. Loading and saving both go through the shared static vellaNixCore:
 * request fields are set on it, trSendToG1Server is awaited on a background task, and after a load
 * the profile values are read back from the same members. The constructor sets up the page and its
 * handlers and then starts the load without waiting for it. Each server call is guarded by an
 * online check, and results are reported through braviNexClass alerts.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using mivanor.Pages.Nav;
using vellaNixCore;
using mivanor.AppResources;

namespace mivanor.Pages
{
    using vellaNixCore = global::vellaNixCore.vellaNixCore;
    public partial class ProfilePage : ContentPage
    {
        public ProfilePage()
        {
            // Must come first, because it creates the named controls (trInfoF, trSaveBut,
            // trChangePassST) that the lines below use.
            InitializeComponent();

            trInitForm();

            // A tap recognizer attached to trChangePassST opens the password page when it is
            // tapped.
            var ChangePass_Tap = new TapGestureRecognizer();
            ChangePass_Tap.Tapped += ChangePass_Tapped;
            trChangePassST.GestureRecognizers.Add(ChangePass_Tap);

            // trOnFormLoad is async void, so the constructor returns before the profile arrives
            // and the entries stay empty until the request finishes.
            trOnFormLoad();
        }

        void trInitForm()
        {
            // Android gets a white info frame; every other platform uses the light bar colour.
            if (Device.RuntimePlatform == Device.Android)
            {
                trInfoF.BackgroundColor = Color.White;
            }
            else
            {
                trInfoF.BackgroundColor = Color.FromHex(App.strBarColorLight);
            }
            trSaveBut.BackgroundColor = Color.FromHex(App.strBarColor);
        }

        void TrHomeIV_Clicked(object sender, EventArgs e)
        {
            // Pushes a new modal navigation stack rooted at MainPage instead of going back, and
            // the push is not awaited.
            Navigation.PushModalAsync(new NavigationPage(new MainPage()) { BarBackgroundColor = Color.FromHex(App.strBarColor), BarTextColor = Color.White });
        }

        async void trOnFormLoad()
        {
            // Resets the shared vellaNixCore state before the online check; trGetProfileInfo
            // resets it again before building its own request.
            vellaNixCore.trLoadDefaultG1Profile();

            // Online status is checked once; when offline, a data connection error is shown and no
            // request is sent.
            if (DataPollingPage.GetInstance().IsOnline())
            {
                // The returned string is ignored because trGetProfileInfo shows its own error
                // alert.
                await trGetProfileInfo();
            }
            else
            {
                braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, AppResources.AppResources.DataConnection));
            }
        }

        // api request 
        private async Task<string> trGetProfileInfo()
        {
            string strReturn = string.Empty;

            vellaNixCore.trLoadDefaultG1Profile();

            // vellaNixCore is shared state: the action, method and fields set here are what
            // trSendToG1Server sends, so they must all be set before the call.
            vellaNixCore.strAction = "custGetAgentProfile";
            vellaNixCore.strMethod = "uidpass";
            vellaNixCore.strRemark = "";
            vellaNixCore.strPItem = "";

            // The loading alert stays up while the request runs and is disposed once the call
            // returns.
            var loadingAlert = braviNexClass.trShowLoadingAlert(AppResources.AppResources.LoadingUserProfile, "");
            var alert = braviNexClass.trShowInteractive(loadingAlert);

            // Task.Run runs the server call off the UI thread; the await resumes on the calling
            // context, so the entries below are updated on the UI thread.
            await Task.Run(async () => {
                strReturn = await vellaNixCore.trSendToG1Server(15);
            });
            alert.Dispose();

            // Only a reply starting with "Done" counts as success; any other reply is shown word
            // for word as the error text.
            if (strReturn.StartsWith("Done"))
            {
                // The empty catch discards any exception thrown while filling the entries, so
                // fields after the failing one stay unfilled.
                try
                {
                    Title = "Profile - " + vellaNixCore.strUserId;
                    trFirstNameET.Text = vellaNixCore.strNameFirst;
                    trLastNameET.Text = vellaNixCore.strNameLast;
                    trPhoneET.Text = vellaNixCore.strHp1;
                    trEmailET.Text = vellaNixCore.strEmail;
                    trAdd1ET.Text = vellaNixCore.strAddLine1;
                    trAdd2ET.Text = vellaNixCore.strAddLine2;
                    trPostcodeET.Text = vellaNixCore.strPostCode;
                    trCityET.Text = vellaNixCore.strCity;
                    trStateET.Text = vellaNixCore.strState;
                    trCountryET.Text = vellaNixCore.strCountry;
                }
                catch { }
            }
            else
            {
                var errorAlert = braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, strReturn);
                braviNexClass.trShowInteractive(errorAlert);
            }

            return strReturn;
        }

        async void ChangePass_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ChangePasswordPage());
        }

        async void trSaveBtn_OnClick(object sender, EventArgs e)
        {
            // Validation and saving only happen when online.
            if (DataPollingPage.GetInstance().IsOnline())
            {
                string strCheck = trCheckVariable();
                // Saving goes ahead only when the text starts with "Done"; on success
                // trCheckVariable returns AppResources.Done.
                if (strCheck.StartsWith("Done"))
                {
                    await trSaveProfileInfo();
                }
                else
                {
                    braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, strCheck));
                }
            }
            else
            {
                braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, AppResources.AppResources.DataConnection));
            }
        }

        /// <summary>
        /// Checks first name, last name, phone and email in that order and stops at the first
        /// failure. It focuses that entry and returns a localized error message. Phone needs more
        /// than 8 characters, so "12345678" is rejected and a 9-character number passes. Address
        /// fields are not checked.
        /// </summary>
        string trCheckVariable()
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
                return AppResources.AppResources.Done;
            }
            return strReturn;
        }

        private async Task<string> trSaveProfileInfo()
        {
            string strReturn = string.Empty;

            // Unlike the load, no trLoadDefaultG1Profile reset happens here, so only the members
            // assigned below are set for this request.
            vellaNixCore.strAction = "custUpdateAgentProfile";
            vellaNixCore.strMethod = "uidpass";
            vellaNixCore.strRemark = "";
            // The stored user id and password are copied into the agent fields, so the update
            // request carries the current credentials.
            vellaNixCore.strAgentId = vellaNixCore.strUserId;
            vellaNixCore.strAgentPass = vellaNixCore.strUserPass;

            vellaNixCore.strNameFirst = trFirstNameET.Text;
            vellaNixCore.strNameLast = trLastNameET.Text;
            vellaNixCore.strHp1 = trPhoneET.Text;
            vellaNixCore.strEmail = trEmailET.Text;
            vellaNixCore.strAddLine1 = trAdd1ET.Text;
            vellaNixCore.strAddLine2 = trAdd2ET.Text;
            vellaNixCore.strPostCode = trPostcodeET.Text;
            vellaNixCore.strCity = trCityET.Text;
            vellaNixCore.strState = trStateET.Text;
            vellaNixCore.strCountry = trCountryET.Text;

            var loadingAlert = braviNexClass.trShowLoadingAlert(AppResources.AppResources.SavingUserProfile, "");
            var alert = braviNexClass.trShowInteractive(loadingAlert);

            await Task.Run(async () => {
                strReturn = await vellaNixCore.trSendToG1Server(15);
            });
            alert.Dispose();

            // Uses Contains rather than StartsWith. A reply holding neither "Done" nor "Error"
            // shows no alert at all.
            if (strReturn.Contains("Done"))
            {
                var successAlert = braviNexClass.trShowSuccessAlert(AppResources.AppResources.Succeed, AppResources.AppResources.SaveSuccess);
                braviNexClass.trShowInteractive(successAlert);
                // The OK handler is attached after the alert is shown; pressing OK opens MainPage
                // in a new modal navigation stack.
                successAlert.OkButton.Action += () => 
                {
                    Navigation.PushModalAsync(new NavigationPage(new MainPage()) { BarBackgroundColor = Color.FromHex(App.strBarColor), BarTextColor = Color.White });
                };
            }
            else if (strReturn.Contains("Error"))
            {
                var errorAlert = braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, strReturn);
                braviNexClass.trShowInteractive(errorAlert);
            }

            return strReturn;
        }

        async void trLogoutBtn_OnClick(object sender, EventArgs e)
        {
            // DisplayAlert returns true when "Yes" is chosen.
            bool result = await DisplayAlert(AppResources.AppResources.Logout, AppResources.AppResources.ConfirmLogout, "Yes", "No");
            if (result)
            {
                if (App.Current.Properties.ContainsKey("IsLoginOrNot"))
                    App.Current.Properties.Remove("IsLoginOrNot");

                // Clear removes every stored application property, including the login flag
                // removed just above.
                App.Current.Properties.Clear();

                // The login page is pushed modally on top of the current pages rather than
                // replacing them.
                await Navigation.PushModalAsync(new NavigationPage(new LoginPage()) { BarBackgroundColor = Color.FromHex(App.strBarColor), BarTextColor = Color.White });
            }
        }
    }
}
