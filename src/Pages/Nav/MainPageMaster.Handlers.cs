/*
 * Handles taps on the navigation master page: sharing the app's store links, opening the settings
 * and about pages, contacting support by WhatsApp or phone, and logging out. Both support contacts
 * read a number from sInfo, show a short toast and stop when it is empty, and otherwise ask for
 * confirmation first. Logout wipes the application properties and covers the page with a modal
 * login page.
 */
using Plugin.Toast;
using Plugin.Messaging;
using Plugin.Share;
using Plugin.Share.Abstractions;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mivanor.Pages.Nav
{
    using AppResources = mivanor.AppResources.AppResources;

    public partial class MainPageMaster : ContentPage
    {
        private void Share_Tapped(object sender, EventArgs e)
        {
		    string strQrLinkage = string.Empty;
		    string strShare = string.Empty;

			// The optional lead message is the urlMsg of the first entry the dictionary
			// enumerates; with no entries the string stays empty.
			if (vellaNixCore.vellaNixCore.dicLicInfo.Count > 0)
			{
				strQrLinkage	= vellaNixCore.vellaNixCore.dicLicInfo.FirstOrDefault().Value.urlMsg;
			}

			// With an empty message the text is the Android label, newline, Android URL, a blank
			// line, then the iOS label, newline and iOS URL; a non-empty message is put in front,
			// followed by a blank line.
			if (string.IsNullOrEmpty(strQrLinkage))
			{
				strShare = AppResources.Android + "\n" + sInfo.strUrlAnd + "\n\n" + AppResources.iOS + "\n" + sInfo.strUrlIos;
			}
			else
			{
				strShare = strQrLinkage + "\n\n" + AppResources.Android + "\n" + sInfo.strUrlAnd + "\n\n" + AppResources.iOS + "\n" + sInfo.strUrlIos;
			}


			CrossShare.Current.Share(new ShareMessage
	        {
	            Title = "Share",
		        Text = strShare,
	        });
        }

	    private async void Setting_Tapped(object sender, EventArgs e)
	    {
		    await Navigation.PushAsync(new SettingPage());
	    }

	    private void OnWhatsappClicked()
	    {
		    trWhatsApp(sInfo.strCSWhatsApp);
	    }

	    private async void trWhatsApp(string strPhone)
	    {
		    if (string.IsNullOrEmpty(strPhone))
		    {
			    CrossToastPopUp.Current.ShowToastMessage("Not available", Plugin.Toast.Abstractions.ToastLength.Short);

			    return;
		    }

		    bool isAccept = await DisplayAlert(AppResources.Support, "Contact our support team using WhatsApp?", "Yes", "No");
		    if (isAccept)
		    {
			    try
			    {
				    // Only iOS and Android open a link; on any other platform a confirmed request
				    // does nothing.
				    switch (Device.RuntimePlatform)
				    {
					    case Device.iOS:
						    await Launcher.OpenAsync(new Uri(string.Format("https://wa.me/" + strPhone)));
						    break;
					    case Device.Android:
						    // The Android link puts "+" before the number and passes an empty text
						    // parameter, while the iOS link uses the number as given.
						    await Launcher.OpenAsync(new Uri(string.Format("https://api.whatsapp.com/send?phone=+" + strPhone + "&text=")));
						    break;
				    }
			    }
			    catch (Exception)
			    {
				    // Any exception from building the URI or launching it ends up here.
				    braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert("Error", "This device may not have WhatsApp installed. Please install WhatsApp."));

				    return;
			    }
		    }
	    }

	    private async void OnCallClicked()
        {
			string strPhone = sInfo.strCSCareline;
			if (string.IsNullOrEmpty(strPhone))
			{
				CrossToastPopUp.Current.ShowToastMessage("Not available", Plugin.Toast.Abstractions.ToastLength.Short);

				return;
			}

			bool isAccept = await DisplayAlert(AppResources.Support, "Contact our support team using call?", "Yes", "No");
			if (isAccept)
			{
				var phoneDialer = CrossMessaging.Current.PhoneDialer;
				// The dialer is checked first, so devices without calling get an error alert
				// instead.
				if (phoneDialer.CanMakePhoneCall)
				{
					phoneDialer.MakePhoneCall(strPhone);
				}
				else
				{
					braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert("Error", "Call is not supported on this device"));
				}
			}
        }

        private async void OnAboutClicked()
        {
            await Navigation.PushAsync(new AboutPage());
        }

        private bool trCheckForLoggedIn()
        {
            return DataPollingPage.GetInstance().IsLoggedIn();
        }

        /// <summary>
        /// Returning true marks the back press as handled, so the hardware back button never leaves
        /// this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            /* Do nothing */
            return true;
        }

        private async void trLogoutBtn_Clicked(object sender, EventArgs e)
        {
            bool isLogout = await DisplayAlert(AppResources.Logout, AppResources.ConfirmLogout, "Yes", "No");
            if (isLogout)
            {
                if (Application.Current.Properties.ContainsKey("IsLoginOrNot"))
                {
                    Application.Current.Properties.Remove("IsLoginOrNot");
                }

                // Clear removes every stored property, not only the login flag.
                Application.Current.Properties.Clear();

                // The login page gets its own navigation bar, coloured from App.strBarColor, and
                // is pushed modally over the current stack.
                NavigationPage tNav = new NavigationPage(new LoginPage())
                {
                    BarBackgroundColor = Color.FromHex(App.strBarColor),
                    BarTextColor = Color.White
                };

                await Navigation.PushModalAsync(tNav);
            }
        }
    }
}
