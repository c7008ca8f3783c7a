/*
 * Lists company entries and lets the user call or navigate to one of them. Each time the page
 * appears, it runs the view model's load command, but only when the polling page's singleton
 * reports the device online; otherwise it shows an error alert. Picking an entry opens an action
 * sheet, and the chosen label is matched against resource strings. The match dials the entry's
 * contact number, opens a platform map link, or opens a Waze link. The selection is then cleared
 * so the same entry can be picked again.
 */
using System;
using System.Linq;
using mivanor.AppResources;
using mivanor.Class;
using Plugin.Messaging;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mivanor.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompanyNavigationPage : ContentPage
    {
        NavigationViewModel viewModel;

        public CompanyNavigationPage()
        {
            InitializeComponent();

            // The same instance is kept in the field and used as the binding source, so commands
            // run through the field update what the page shows.
            BindingContext = viewModel = new NavigationViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (viewModel == null)
            {
                viewModel = new NavigationViewModel();
            }

            // Runs on every appearance, not just the first, so returning to the page reloads the
            // list.
            trLoadMerc_Execution();
        }

        void TrHomeIV_Clicked(object sender, EventArgs e)
        {
            Navigation.PushModalAsync(new NavigationPage(new Nav.MainPage())
            {
                BarBackgroundColor = Color.FromHex(App.strBarColor),
                BarTextColor = Color.White
            });
        }

        void trLoadMerc_Execution()
        {
            // Without a connection nothing is loaded and the list keeps whatever it last held.
            if (DataPollingPage.GetInstance().IsOnline())
                viewModel.LoadItemsCommand.Execute(null);
            else
            {
                braviNexClass.trShowInteractive(
                    braviNexClass.trShowErrorAlert("Internet connection not available",""));
            }
        }

        async void trMerchantListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CompanyNavigation item = e.CurrentSelection.FirstOrDefault() as CompanyNavigation;
            // Clearing the selection at the end of this handler raises the event again with an
            // empty selection; this check returns before a second action sheet would open.
            if (item == null)
                return;

            // Cancel or dismissing the sheet matches none of the branches below, so control goes
            // straight to clearing the selection.
            var action = await DisplayActionSheet(AppResources.AppResources.NavigationOptions,
                AppResources.AppResources.Cancel, null, AppResources.AppResources.MakeACall,
                AppResources.AppResources.NavigateWithGoogleMaps, AppResources.AppResources.NavigateWithWaze);

            if (action == AppResources.AppResources.MakeACall)
            {
                var phoneDialer = CrossMessaging.Current.PhoneDialer;
                // Devices that cannot dial get the not-supported error, even when a number is
                // present.
                if (phoneDialer.CanMakePhoneCall)
                {
                    // A null or empty number is rejected before the dialer is called.
                    if (string.IsNullOrEmpty(item.CompanyContactNumber))
                    {
                        braviNexClass.trShowInteractive(
                            braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, "Invalid phone number"));
                    }
                    else
                    {
                        phoneDialer.MakePhoneCall(item.CompanyContactNumber);
                    }
                }
                else
                {
                    braviNexClass.trShowInteractive(
                        braviNexClass.trShowErrorAlert(AppResources.AppResources.Error,
                            AppResources.AppResources.DeviceNotSupport));
                }
            }
            else if (action == AppResources.AppResources.NavigateWithGoogleMaps)
            {
                trNavigate(item);
            }
            else if (action == AppResources.AppResources.NavigateWithWaze)
            {
                try
                {
                    trNavigateWithWaze(item);
                }
                catch
                {
                    braviNexClass.trShowInteractive(
                        braviNexClass.trShowErrorAlert(AppResources.AppResources.Error,
                            AppResources.AppResources.ErrorWaze));
                }
            }

            try
            {
                if (trMerchantListView.SelectedItem != null)
                {
                    // Resetting to null lets a later tap on the same row raise SelectionChanged
                    // again.
                    trMerchantListView.SelectedItem = null;
                }
            }
            catch (Exception)
            {
            }
        }

        void trNavigate(CompanyNavigation item)
        {
            // Runtime platforms other than iOS and Android get no action here.
            if (Device.RuntimePlatform == "iOS")
            {
                Launcher.OpenAsync(new Uri("http://maps.apple.com/?daddr=" + item.CompanyLongitude + "," + item.CompanyLatitude));
            }
            else if (Device.RuntimePlatform == "Android")
            {
                Launcher.OpenAsync(new Uri("http://maps.google.com/?daddr=" + item.CompanyLongitude + "," + item.CompanyLatitude));
            }
        }

        async void trNavigateWithWaze(CompanyNavigation item)
        {
            // The navigate=yes parameter asks Waze to start routing straight away instead of just
            // showing the location.
            await Launcher.OpenAsync(new Uri(@"https://waze.com/ul?ll=" + item.CompanyLongitude + "," + item.CompanyLatitude
                                                           + "&navigate=yes"));
        }
    }
}
