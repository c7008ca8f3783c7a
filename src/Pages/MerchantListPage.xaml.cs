/*
 * Lists merchants from MerchantListViewModel and, when one is tapped, offers a phone call,
 * Apple/Google Maps navigation or Waze navigation. Each appearance reloads the list only when the
 * connectivity check reports online, and raises an error alert otherwise. Both navigation methods
 * read the shared Address, Latitude and Longitude fields, so those must hold the intended values
 * before either runs.
 */
using mivanor.Class;
using mivanor.ViewModels;
using Plugin.Messaging;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mivanor.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MerchantListPage : ContentPage
    {
        /// <summary>
        /// Same instance as BindingContext; its LoadItemsCommand fills the list.
        /// </summary>
        MerchantListViewModel viewModel;

        /// <summary>
        /// Coordinates used only by the Waze link; no code here replaces them with a merchant's.
        /// </summary>
        string Longitude = "100.496767";
        string Latitude = "5.637117";
        /// <summary>
        /// Default destination, replaced only when the Google Maps option is picked; the Waze link
        /// reads whatever value it holds at that moment.
        /// </summary>
        string Address = "12, Example Street, Sample Town, 00000, Example State";

        public MerchantListPage()
        {
            InitializeComponent();
            BindingContext = viewModel = new MerchantListViewModel();
        }

        /// <summary>
        /// Opens the main page modally inside a new NavigationPage styled with the app bar colour;
        /// the push is not awaited.
        /// </summary>
        private void TrHomeIV_Clicked(object sender, EventArgs e)
        {
            Navigation.PushModalAsync(new NavigationPage(new Pages.Nav.MainPage()) {
                BarBackgroundColor = Color.FromHex(App.strBarColor),
                BarTextColor = Color.White
            });
        }

        /// <summary>
        /// Runs on every appearance, so returning to this page reloads the merchants.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            trLoadMerc_Execution();
        }

        void trLoadMerc_Execution() {
            if (DataPollingPage.GetInstance().IsOnline())
            {
                viewModel.LoadItemsCommand.Execute(null);
            }
            else
            {
                braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(
                    "Internet connection not available", ""));
            }
        }

        /// <summary>
        /// A null SelectedItem, as raised when the selection is cleared below, returns early so the
        /// action sheet does not reopen.
        /// </summary>
        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var merchantItem = args.SelectedItem as MerchantListItems;
            if (merchantItem == null)
                return;

            try {
                OnItem_ClickExecution(merchantItem);
            }
            catch (Exception ex) {
                
            }

            // Clearing the selection lets the same merchant be tapped again.
            try
            {
                if (this.trMerchantListView.SelectedItem != null)
                {
                    this.trMerchantListView.SelectedItem = null;
                }
            }
            catch (Exception ex) {
            }
        }

        async void OnItem_ClickExecution(MerchantListItems item)
        {
            trMerchantListView.SelectedItem = Color.Transparent;

            // The returned string is matched against these button labels, so a renamed label needs
            // its comparison changed too; Cancel or dismissal matches none and does nothing.
            var action = await DisplayActionSheet("Make a call or do a navigation?", "Cancel",
                        null, "Make A Call", "Navigate with GoogleMaps", "Navigate with Waze");

            if (action == "Make A Call")
            {
                if (!string.IsNullOrEmpty(item.Phone))
                {
                    // Dials only when the phone is non-empty and the device can place calls.
                    var phoneDialer = CrossMessaging.Current.PhoneDialer;

                    if (phoneDialer.CanMakePhoneCall)
                        phoneDialer.MakePhoneCall(item.Phone, null);
                    else
                        braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert("Error",
                            "This device cannot support to make a call!"));
                }
                else {
                    braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert("Error",
                        "Merchant does not have contact info provided."));
                }
            }
            else if (action == "Navigate with GoogleMaps") {
                // Must be set before trNavigate, which reads the field.
                Address = item.Address;
                trNavigate();
            }
            else if (action == "Navigate with Waze")
            {
                // Any exception while opening the Waze link is reported as Waze possibly being
                // absent.
                try
                {
                    trNavigateWithWaze();
                }
                catch {
                    braviNexClass.trShowInteractive(
                        braviNexClass.trShowErrorAlert("Error","This device may not have Waze app installed."));
                }
            }
        }

        /// <summary>
        /// Only iOS and Android are handled; other platforms open nothing.
        /// </summary>
        void trNavigate() {
            if (Device.RuntimePlatform == Device.iOS)
            {
                // Navigation targets Address, set to the tapped merchant's address; the address goes
                // into the query unescaped.
                Device.OpenUri(new Uri("http://maps.apple.com/?daddr=" + Address));
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                Device.OpenUri(new Uri("http://maps.google.com/?daddr=" + Address));
            }
        }

        void trNavigateWithWaze() {
            Device.OpenUri(new Uri("https://waze.com/ul?q=" + Address + "&ll=" + Latitude + "," + Longitude + "&navigate=yes"));
        }
    }
}
