/*
 * Builds an information page whose labels and icons each open a contact channel: phone dialer,
 * email, website, WhatsApp, Facebook or a map app. The constructor loads the XAML and sets
 * localized texts. It then attaches one tap recognizer per element, and each handler passes a URI
 * or number to the platform. Location taps first ask which navigation app to use, then build a
 * query from the shared address field.
 */
using mivanor.AppResources;
using mivanor.Pages.Nav;
using Plugin.Messaging;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mivanor.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage
    {
        /// <summary>
        /// Place string that Location_Tapped puts into the navigation query, whichever app is
        /// chosen.
        /// </summary>
        string address = "https://www.google.com/maps/place/Sample+Office/@0.0,0.0,17z";
        public AboutPage()
        {
            // Must run first: it creates the named elements (trEmailSL, trCallTV and so on) that
            // the lines below use, which would otherwise be null.
            InitializeComponent();

            trInitView();

            var emailTapped = new TapGestureRecognizer();
            emailTapped.Tapped += Email_Tapped;
            trEmailSL.GestureRecognizers.Add(emailTapped);

            var websiteTapped = new TapGestureRecognizer();
            // A lambda is used here because OnWebsiteClicked takes no sender or event arguments.
            websiteTapped.Tapped += (s, e) =>
            {
                OnWebsiteClicked();
            };
            trWebsiteIV.GestureRecognizers.Add(websiteTapped);

            var whatsappTapped = new TapGestureRecognizer();
            whatsappTapped.Tapped += Whatsapp_Tapped;
            trWhatsappIV.GestureRecognizers.Add(whatsappTapped);

            var FbTapped = new TapGestureRecognizer();
            FbTapped.Tapped += Facebook_Tapped;
            trFbIV.GestureRecognizers.Add(FbTapped);

            var CallTapped = new TapGestureRecognizer();
            CallTapped.Tapped += Call_Tapped;
            trCallSL.GestureRecognizers.Add(CallTapped);

            var LocationTapped = new TapGestureRecognizer();
            LocationTapped.Tapped += Location_Tapped;
            trLocationSL.GestureRecognizers.Add(LocationTapped);
        }

        private void trInitView()
        {
            Title = AppResources.AppResources.DeveloperInfo;
            trFollowUsLB.Text = AppResources.AppResources.FollowUs;
            trFollowUsDesLB.Text = AppResources.AppResources.FollowUsDes;
        }

        private void TrHomeIV_Clicked(object sender, EventArgs e)
        {
            // Wraps a new MainPage in a NavigationPage so it shows a bar colored from
            // App.strBarColor, pushed modally over this page.
            Navigation.PushModalAsync(new NavigationPage(new MainPage())
            {
                BarBackgroundColor = Color.FromHex(App.strBarColor),
                BarTextColor = Color.White
            });
        }

        private void Call_Tapped(object sender, EventArgs e)
        {
            var phoneDialer = CrossMessaging.Current.PhoneDialer;
            // The number dialed is whatever trCallTV displays, with no contact name; without
            // dialer support braviNexClass gets the localized error title and not-supported
            // message.
            if (phoneDialer.CanMakePhoneCall)
                phoneDialer.MakePhoneCall(trCallTV.Text, null);
            else
                braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(AppResources.AppResources.Error,
                    AppResources.AppResources.DeviceNotSupport));
        }

        private void Facebook_Tapped(object sender, EventArgs e)
        {
            // If opening the Facebook app link throws, the localized Facebook-not-found error is
            // shown instead.
            try
            {
                Device.OpenUri(new Uri("fb://page/000000000000000"));
            }
            catch (Exception)
            {
                braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(AppResources.AppResources.Error,
                    AppResources.AppResources.FacebookNotFound));
            }
        }

        private void Whatsapp_Tapped(object sender, EventArgs e)
        {
            // iOS and Android use different WhatsApp link forms for the same number; on any other
            // platform no case matches and the tap does nothing.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    Device.OpenUri(new Uri(String.Format("https://wa.me/{0}", "60100000000")));
                    break;
                case Device.Android:
                    Device.OpenUri(new Uri(String.Format("https://api.whatsapp.com/send?phone=+{0}&text=", "60100000000")));
                    break;
            }
        }

        private void Email_Tapped(object sender, EventArgs e)
        {
            Launcher.OpenAsync(new Uri("mailto:admin@company.example"));
        }

        private void OnWebsiteClicked()
        {
            Launcher.OpenAsync(new Uri("http://www.company.example"));
        }

        private async void Location_Tapped(object sender, EventArgs e)
        {
            // The buttons and the comparisons below use the same resource strings, so matching
            // works in any language; Cancel or dismissal matches neither branch and nothing opens.
            var action = await DisplayActionSheet(AppResources.AppResources.ChooseYourNavigationApp,
                AppResources.AppResources.Cancel, null, AppResources.AppResources.GoogleMaps,
                AppResources.AppResources.Waze);

            if(action == AppResources.AppResources.GoogleMaps)
            {
                // On iOS the Google Maps choice uses an Apple Maps link; other platforms use a
                // Google Maps link.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    await Launcher.OpenAsync(new Uri(string.Format("http://maps.apple.com/maps?q={0}", address)));
                }
                else
                {
                    await Launcher.OpenAsync(new Uri(string.Format("http://maps.google.com/maps?q={0}", address)));
                }
            }
            else if(action == AppResources.AppResources.Waze)
            {
                // The navigate flag makes Waze start routing to the address instead of only
                // showing it.
                await Launcher.OpenAsync(new Uri(string.Format("https://waze.com/ul?q=" + address + "&0.000000&0.000000&navigate=yes")));
            }
        }
    }
}
