/*
 * Builds the settings screen: the constructor loads the XAML, colours the main view, and attaches
 * tap handlers to three rows. The profile row opens ProfilePage, the language row shows a toast,
 * and the empty-cart row asks for confirmation before clearing the cart_User table.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using mivanor.AppResources;
using System.Net.Http;
using Newtonsoft.Json;
using Plugin.Connectivity;
using System.Runtime.CompilerServices;
using System.ComponentModel.Design.Serialization;
using Plugin.Toast;
using InteractiveAlert;
using Xamarin.Forms.Internals;

namespace mivanor.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingPage : ContentPage
    {
        public SettingPage()
        {
            InitializeComponent();
            // This must run after InitializeComponent, because trMainView exists only once the
            // XAML has been loaded.
            trInitView();

            // The rows have no click event of their own, so each one gets its own tap recognizer.
            TapGestureRecognizer Language_TapGestureRecognizer = new TapGestureRecognizer();
            Language_TapGestureRecognizer.Tapped += Language_Tapped;
            trLanguageSL.GestureRecognizers.Add(Language_TapGestureRecognizer);

            TapGestureRecognizer Userprofile_TapGestureRecognizer = new TapGestureRecognizer();
            Userprofile_TapGestureRecognizer.Tapped += Userprofile_Tapped;
            trProfileSL.GestureRecognizers.Add(Userprofile_TapGestureRecognizer);

            TapGestureRecognizer EmptyCart_TapGestureRecognizer = new TapGestureRecognizer();
            EmptyCart_TapGestureRecognizer.Tapped += trEmptyCartSL_Tapped;
            trEmptyCartSL.GestureRecognizers.Add(EmptyCart_TapGestureRecognizer);
            
        }

        private void trInitView()
        {
            // App.strBarColorLight is a hex colour string that Color.FromHex parses.
            trMainView.BackgroundColor = Color.FromHex(App.strBarColorLight);
        }

        private bool trCheckForLoggedIn()
        {
            return DataPollingPage.GetInstance().IsLoggedIn();
        }

        //Chuyển sang trang thông tin user
        private async void Userprofile_Tapped(object sender, EventArgs e)
        {
                await Navigation.PushAsync(new ProfilePage());
        }

        private async void Language_Tapped(object sender, EventArgs e)
        {
            CrossToastPopUp.Current.ShowToastMessage("Coming soon");
        }

        private async void trEmptyCartSL_Tapped(object sender, EventArgs e)
        {
            string strMessage = "Confirm to empty your cart?";
            // DisplayAlert returns true only for the Yes button, so choosing No or dismissing the
            // dialog leaves the cart untouched.
            if (await DisplayAlert(AppResources.AppResources.Attention, strMessage, AppResources.AppResources.Yes, AppResources.AppResources.No))
            {
                trDeleteFromCartExecution();
            }
        }

        private void trDeleteFromCartExecution()
        {
            // The table is dropped first, then trCheckIfSalesTableExist runs on the same name, so
            // the check sees the state after the drop.
            braviNexClass.trDropSqTableSales("cart_User");
            braviNexClass.trCheckIfSalesTableExist("cart_User");

            // The success alert appears once both calls return, without any check of their
            // outcome.
            braviNexClass.trShowInteractive(braviNexClass.trShowSuccessAlert("Succeed", "Cart is empty now."));
        }
    }
}
