/*
 * Shows a store web page, warning first when the data connection is down, and lets the home button
 * open the main page modally inside its own navigation stack.
 */
namespace mivanor.Pages {
    using System;
    using Xamarin.Forms;

    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class OnlineStorePage : Xamarin.Forms.ContentPage {

		public OnlineStorePage()
		{
            InitializeComponent();

            // check connectivity
            if (!DataPollingPage.GetInstance().IsOnline()) {
                braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, AppResources.AppResources.DataConnection));
            }

            trOnlineStoreWV.Source = @"https://shop.example/ebiz/index.php";
        }

        void TrHomeIV_Clicked(object sender, EventArgs e)
        {
            // The bar color is parsed from the app-wide hex string App.strBarColor.
            var navController = new NavigationPage(new Nav.MainPage())
            {
                BarBackgroundColor = Xamarin.Forms.Color.FromHex(App.strBarColor),
                BarTextColor = Xamarin.Forms.Color.White
            };

            Navigation.PushModalAsync(navController);
        }
    }
}
