/*
 * Runs a ZXing camera scanner and routes each decoded text. Absolute URIs open in the main detail
 * page's web view and this page pops off the navigation stack. Any other text fills a result panel
 * that offers copy and share buttons. The scanner runs only while the page is visible: it starts
 * in OnAppearing and stops in OnDisappearing.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using mivanor.Pages.Nav;
using Plugin.Share;
using Plugin.Share.Abstractions;

namespace mivanor.Pages
{    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QrScannerPage : ContentPage
    {
        String appPackageName = "com.g1.sampleapp";
        public QrScannerPage()
        {

            InitializeComponent();

            // The result panel stays hidden until a scan that is not a URI fills the label.
            trResultTextCV.IsVisible = false;

            trCopyBut.Clicked += async delegate
            {
                // Copies the label, then reads the clipboard back to confirm the copy; the panel
                // closes only if the clipboard holds text afterwards.
                await Xamarin.Essentials.Clipboard.SetTextAsync(trResultLB.Text);
                if (Xamarin.Essentials.Clipboard.HasText)
                {
                    var text = await Xamarin.Essentials.Clipboard.GetTextAsync();
                    DisplayAlert(mivanor.AppResources.AppResources.Succeed, mivanor.AppResources.AppResources.YourCopiedTextIs + $"{text})", mivanor.AppResources.AppResources.Ok);
                    trResultTextCV.IsVisible = false;
                }
            };

            trShareBut.Clicked += delegate
            {
                // Shares the app's store link for the running platform; any platform other than
                // iOS and Android shares nothing.
                switch (Device.RuntimePlatform)
                {

                    case Device.iOS:
                        CrossShare.Current.Share(new ShareMessage { Url = "https://apps.apple.com/us/app/sampleapp/id/1000000000?l=ms" }, null);
                        break;


                    case Device.Android:
                        CrossShare.Current.Share(new ShareMessage { Url = "http://play.google.com/store/apps/details?id=" + appPackageName }, null);
                        break;
                }
            };

            zxing.OnScanResult += (result) =>
                Device.BeginInvokeOnMainThread(async () =>
                {

                    // Pausing analysis first keeps frames that arrive while this result is handled
                    // from queuing more callbacks. Each branch turns analysis back on once it
                    // finishes; a result queued by a frame decoded before the pause is dropped.
                    if (!zxing.IsAnalyzing)
                        return;
                    zxing.IsAnalyzing = false;
                    Uri uriResult;
                    // Only absolute URIs count: text carrying a scheme parses, while plain words
                    // such as hello fail and go to the label.
                    bool IsURI = Uri.TryCreate(result.Text, UriKind.Absolute, out uriResult);

                    if (IsURI)
                    {
                        MainPageDetail.GetInstance().trShowWebView(result.Text);
                        await Navigation.PopAsync();
                        // Analysis resumes once the pop completes; camera scanning itself is
                        // stopped separately by OnDisappearing.
                        zxing.IsAnalyzing = true;

                    }
                    else
                    {
                        trResultTextCV.IsVisible = true;
                        trResultLB.Text = result.Text;

                        zxing.IsAnalyzing = true;

                    }


                });
            overlay.FlashButtonClicked += (sender, e) =>
            {
                this.zxing.IsTorchOn = !this.zxing.IsTorchOn;
            };
        }



        private void TrHomeIV_Clicked(object sender, EventArgs e)
        {
            // Opens a fresh MainPage modally inside a new NavigationPage styled with the app's bar
            // colour.
            Navigation.PushModalAsync(new NavigationPage(new MainPage())
            {
                BarBackgroundColor = Color.FromHex(App.strBarColor),
                BarTextColor = Color.White
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Camera scanning runs only while this page is on screen.
            zxing.IsScanning = true;
        }

        protected override void OnDisappearing()
        {
            zxing.IsScanning = false;
            base.OnDisappearing();
        }
    }
}
