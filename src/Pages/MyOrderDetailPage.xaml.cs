/*
 * Displays an order's details text handed in by the caller, tints the copy button and status area
 * from the app's bar colour strings, and offers two actions: copying the shown text to the
 * clipboard with a short toast, or opening the main page modally.
 */
using mivanor.Pages.Nav;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace mivanor.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyOrderDetailPage : ContentPage
    {
        #region Basic Var Declaration

        public static string strCustID { get; set; }
        public static string strDocID { get; set; }
        #endregion

        #region MethodDeclaration

        public MyOrderDetailPage(string strDetails)
        {
            InitializeComponent();
            // Must run after InitializeComponent, because the colored controls exist only once the
            // XAML has loaded.
            trInitView();

            trInfoLB.Text = strDetails;
        }
        private void trInitView()
        {
            trCopyBut.BackgroundColor = Color.FromHex(App.strBarColor);
            trStatusSL.BackgroundColor = Color.FromHex(App.strBarColorLight);


        }
		private void TrHomeIV_Clicked(object sender, EventArgs e)
		{
			
		// Wrapping the main page in a new NavigationPage gives it its own bar in the app colour.
		Navigation.PushModalAsync(new NavigationPage(new MainPage()){ BarBackgroundColor = Color.FromHex(App.strBarColor), BarTextColor = Color.White });
           
		}
		

	
	private void trCopyBut_OnClick(object sender, EventArgs e)
        {
            Clipboard.SetTextAsync(trInfoLB.Text);
            Plugin.Toast.CrossToastPopUp.Current.ShowToastMessage(AppResources.AppResources.TextCopied, Plugin.Toast.Abstractions.ToastLength.Short);
        }

        #endregion
    }
}
