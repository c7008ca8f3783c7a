/*
 * Lets a signed-in user change their password. Three entry fields, each with a pair of eye icons
 * that toggle masking, are checked locally before the new password is sent to the server through
 * the shared vellaNixCore state. The save button handler checks the connection and calls
 * trCheckVariable, and only on "Done" runs trSaveNewPassword. That method sets the action, method
 * and new password on vellaNixCore before the send call reads them. On success the stored password
 * and the saved login record are replaced, and tapping OK on the success alert returns to the main
 * page; any failure shows an error alert and stays here.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using InteractiveAlert;
using mivanor.AppResources;

namespace mivanor.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePasswordPage : ContentPage
    {
        /// <summary>
        /// Starts with every hide icon shown and every open icon hidden. Each tap handler below
        /// sets one icon of its pair visible and the other hidden, so exactly one icon per field
        /// shows.
        /// </summary>
        public ChangePasswordPage()
        {
            InitializeComponent();
            trInitForm();
            trHideCurPassIV.IsVisible = true;
            trOpenCurPassIV.IsVisible = false;
            trHidePassIV.IsVisible = true;
            trOpenPassIV.IsVisible = false;
            trHideConPassIV.IsVisible = true;
            trOpenConPassIV.IsVisible = false;

            // Each icon gets its own recognizer. Tapping a hide icon unmasks its field and swaps
            // to the open icon; tapping an open icon masks the field again.
            var trOpenCurPassTGR = new TapGestureRecognizer();
            trOpenCurPassTGR.Tapped += OpenCurPass_Tapped;
            this.trOpenCurPassIV.GestureRecognizers.Add(trOpenCurPassTGR);

            var trHideCurPassTGR = new TapGestureRecognizer();
            trHideCurPassTGR.Tapped += HideCurPass_Tapped;
            this.trHideCurPassIV.GestureRecognizers.Add(trHideCurPassTGR);

            var trOpenPassTGR = new TapGestureRecognizer();
            trOpenPassTGR.Tapped += OpenPass_Tapped;
            this.trOpenPassIV.GestureRecognizers.Add(trOpenPassTGR);

            var trHidePassTGR = new TapGestureRecognizer();
            trHidePassTGR.Tapped += HidePass_Tapped;
            this.trHidePassIV.GestureRecognizers.Add(trHidePassTGR);

            var trOpenConPassTGR = new TapGestureRecognizer();
            trOpenConPassTGR.Tapped += OpenConPass_Tapped;
            this.trOpenConPassIV.GestureRecognizers.Add(trOpenConPassTGR);

            var trHideConPassTGR = new TapGestureRecognizer();
            trHideConPassTGR.Tapped += HideConPass_Tapped;
            this.trHideConPassIV.GestureRecognizers.Add(trHideConPassTGR);
        }

        private void trInitForm()
        {
            // Android gets a plain white info frame, while other platforms use the light bar
            // colour from App.
            if (Device.RuntimePlatform == Device.Android)
            {
                trInfoF.BackgroundColor = Color.White;
            }
            else
            {
                trInfoF.BackgroundColor = Color.FromHex(mivanor.App.strBarColorLight);
            }
            trPasswordET.TextColor = Color.FromHex(mivanor.App.strBarColor);
            trCurPasswordET.TextColor = Color.FromHex(mivanor.App.strBarColor);
            trConfirmPasswordET.TextColor = Color.FromHex(mivanor.App.strBarColor);
            trSavePassBut.BackgroundColor = Color.FromHex(mivanor.App.strBarColor);
        }

        //move to home
        private void TrHomeIV_Clicked(object sender, EventArgs e)
        {
            // Pushes a new main page modally inside a new NavigationPage styled with the app bar
            // colour; the returned task is not awaited.
            Navigation.PushModalAsync(new NavigationPage(new mivanor.Pages.Nav.MainPage())
            {
                BarBackgroundColor = Color.FromHex(App.strBarColor),
                BarTextColor = Color.White
            });
        }

        /// <summary>
        /// Reveals the current password: the open icon replaces the hide icon and masking is turned
        /// off. OpenCurPass_Tapped undoes exactly these three settings.
        /// </summary>
        private void HideCurPass_Tapped(object sender, EventArgs e)
        {
            trOpenCurPassIV.IsVisible = true;
            trHideCurPassIV.IsVisible = false;
            trCurPasswordET.IsPassword = false;
        }

        private void OpenCurPass_Tapped(object sender, EventArgs e)
        {
            trOpenCurPassIV.IsVisible = false;
            trHideCurPassIV.IsVisible = true;
            trCurPasswordET.IsPassword = true;
        }

        private void OpenConPass_Tapped(object sender, EventArgs e)
        {
            trOpenConPassIV.IsVisible = false;
            trHideConPassIV.IsVisible = true;
            trConfirmPasswordET.IsPassword = true;
        }

        private void HidePass_Tapped(object sender, EventArgs e)
        {
            trOpenPassIV.IsVisible = true;
            trHidePassIV.IsVisible = false;
            trPasswordET.IsPassword = false;
        }

        private void HideConPass_Tapped(object sender, EventArgs e)
        {
            trOpenConPassIV.IsVisible = true;
            trHideConPassIV.IsVisible = false;
            trConfirmPasswordET.IsPassword = false;
        }

        private void OpenPass_Tapped(object sender, EventArgs e)
        {
            trOpenPassIV.IsVisible = false;
            trHidePassIV.IsVisible = true;
            trPasswordET.IsPassword = true;
        }

        async void trSavePassBtn_OnClick(object sender, EventArgs e)
        {
            // Clears the message from any earlier attempt before a new one.
            trMsgLB.Text = "";
            // While offline nothing is validated or sent; only the data connection error is shown.
            if (DataPollingPage.GetInstance().IsOnline())
            {
                string strResultTemp = "";

                strResultTemp = trCheckVariable();
                // Only the exact "Done" result from trCheckVariable leads to the server call.
                // Length failures return an empty string after trPopErr has already shown its own
                // alert.
                if (strResultTemp.StartsWith("Done"))
                    await trSaveNewPassword();
                else if (strResultTemp.StartsWith(AppResources.AppResources.Error))
                    braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, strResultTemp));
            }
            else
            {
                braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, AppResources.AppResources.DataConnection));
            }
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure. Each field needs at least 6
        /// characters, then the current entry must equal the password held in vellaNixCore, then
        /// the new and confirm entries must match. For example, a 5-character new password fails
        /// the second check, focuses that field and returns an empty string. A wrong current
        /// password instead returns the InvalidCurrentPassword text and clears that field.
        /// </summary>
        private string trCheckVariable()
        {
            string strResult = string.Empty;

            if (trCurPasswordET.Text.Length < 6)
            {
                trCurPasswordET.Focus();
                trPopErr(AppResources.AppResources.ValidPassword);
            }
            else if (trPasswordET.Text.Length < 6)
            {
                trPasswordET.Focus();
                trPopErr(AppResources.AppResources.ValidPassword);
            }
            else if (trConfirmPasswordET.Text.Length < 6)
            {
                trConfirmPasswordET.Focus();
                trPopErr(AppResources.AppResources.ValidPassword);
            }
            else if (vellaNixCore.vellaNixCore.strUserPass != trCurPasswordET.Text)
            {
                strResult = AppResources.AppResources.InvalidCurrentPassword;
                trCurPasswordET.Text = "";
                trCurPasswordET.Focus();
            }
            else if (trPasswordET.Text != trConfirmPasswordET.Text)
            {
                strResult = AppResources.AppResources.NewPasswordNotMatch;
                trConfirmPasswordET.Text = "";
                trConfirmPasswordET.Focus();
            }
            else
                return "Done";

            return strResult;
        }

        private void trPopErr(string strErrMsg)
        {
            braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, strErrMsg));
        }

        private async Task trSaveNewPassword()
        {
            string strReturn = string.Empty;
            string strNewPass = string.Empty;

            // The send call reads its request from these shared static fields, so they must be set
            // before trSendToG1Server runs.
            vellaNixCore.vellaNixCore.strAction = "custChangePassword";
            vellaNixCore.vellaNixCore.strMethod = "uidpass";
            strNewPass = trPasswordET.Text;

            vellaNixCore.vellaNixCore.strAgentPass = strNewPass;

            // A loading alert stays up for the whole server round trip and is disposed once the
            // reply arrives, whatever it contains.
            InteractiveAlertConfig alertConfig = braviNexClass.trShowLoadingAlert(AppResources.AppResources.SavingNewPassword, "");
            var alert = braviNexClass.trShowInteractive(alertConfig);

            // The call runs on a pool thread; strReturn is filled through the closure and read
            // only after this await completes.
            await Task.Run(async () =>
            {
                strReturn = await vellaNixCore.vellaNixCore.trSendToG1Server(Convert.ToInt32(vellaNixCore.eServerCode.ChangeUser));
            });

            alert.Dispose();

            // Success is detected by the Done resource text appearing anywhere in the reply.
            if (strReturn.Contains(AppResources.AppResources.Done))
            {
                var successAlert = braviNexClass.trShowSuccessAlert(AppResources.AppResources.Succeed, AppResources.AppResources.PasswordUpdated);

                braviNexClass.trShowInteractive(successAlert);
                // The in-memory password is updated before the login record is rewritten, because
                // trResetRecordLogin stores vellaNixCore.strUserPass.
                vellaNixCore.vellaNixCore.strUserPass = strNewPass;
                trResetRecordLogin();
                // Navigation back to the main page waits until the user taps OK on the success
                // alert.
                successAlert.OkButton.Action += () =>
                {
                    Navigation.PushModalAsync(new NavigationPage(new mivanor.Pages.Nav.MainPage())
                    {
                        BarBackgroundColor = Color.FromHex(App.strBarColor),
                        BarTextColor = Color.White
                    });
                };
            }
            else
            {
                if (strReturn.Contains(AppResources.AppResources.Error))
                {
                    // Only the "No info to be updated" server reply is shown word for word. Every
                    // other error reply, and any reply without the Error text, gets the generic
                    // FailToSave message.
                    if (strReturn.StartsWith("Error: No info to be updated for"))
                        braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, strReturn));
                    else
                        braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, AppResources.AppResources.FailToSave));
                }
                else
                    braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, AppResources.AppResources.FailToSave));
            }
        }

        /// <summary>
        /// Rewrites the saved login record so it holds the new password; trSaveNewPassword starts
        /// this without awaiting it.
        /// </summary>
        private async void trResetRecordLogin()
        {
            string strRecord = "";

            if (Application.Current.Properties.ContainsKey("IsLoginOrNot"))
                Application.Current.Properties.Remove("IsLoginOrNot");

            // Clear drops every stored property, not just the login record, so the check below
            // always passes here.
            Application.Current.Properties.Clear();
            if (!Application.Current.Properties.ContainsKey("IsLoginOrNot"))
            {
                // As at login: the password goes to SecureStorage, the property keeps "<userId>-;-".
                await Xamarin.Essentials.SecureStorage.SetAsync("IsLoginOrNot", vellaNixCore.vellaNixCore.strUserPass);
                strRecord = vellaNixCore.vellaNixCore.strUserId + "-;-";
                Application.Current.Properties.Add("IsLoginOrNot", strRecord);
                // Persists the properties dictionary so the new record survives an app restart.
                await Application.Current.SavePropertiesAsync();
            }
        }
    }
}
