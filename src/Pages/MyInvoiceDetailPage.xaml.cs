/*
 * Shows a details string passed to the constructor, tints the copy button and status area with the
 * app's bar colors, copies the text to the clipboard with a short toast when asked, and opens the
 * main page modally from the home control.
 */
using System;
using Plugin.Toast;
using Plugin.Toast.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using mivanor.AppResources;
using mivanor.Pages.Nav;

namespace mivanor.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyInvoiceDetailPage : ContentPage
    {
        public static string strCustID { get; set; }
        public static string strDocID { get; set; }
        
        public MyInvoiceDetailPage(string strDetails)
        {
            InitializeComponent();

            trInitView();

            trInfoLB.Text = strDetails;
        }

        void trInitView()
        {
            trCopyBut.BackgroundColor = Color.FromHex(App.strBarColor);
            trStatusSL.BackgroundColor = Color.FromHex(App.strBarColorLight);
        }
        
        void TrHomeIV_Clicked(object sender, EventArgs e)
        {
            // Wraps MainPage in a new navigation bar styled like the app's; the push isn't
            // awaited, so the handler returns at once.
            Navigation.PushModalAsync(new NavigationPage(new MainPage())
            {
                BarBackgroundColor = Color.FromHex(App.strBarColor),
                BarTextColor = Color.White
            });
        }

        void trCopyBut_OnClick(object sender, EventArgs e)
        {
            // Copies the label's current text, and the toast may appear before this unawaited copy
            // finishes.
            Clipboard.SetTextAsync(trInfoLB.Text);
            CrossToastPopUp.Current.ShowToastMessage(AppResources.AppResources.TextCopied, ToastLength.Short);
        }
    }
}
