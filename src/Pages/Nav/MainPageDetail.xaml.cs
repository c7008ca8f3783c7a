/*
 * Runs a page that shows either a company contact view or an embedded web view, chosen by the
 * isWebView flag, plus a promotion popup and a second web view, trScanResultWV, that trShowWebView
 * points at a given address. The constructor creates the two banner view models, fills the chosen
 * view, wires the tap handlers and may open the startup popup; the view models must exist before
 * OnPageLoad and trPopOutAnnouncement use them. Each web view reports through a Navigated handler
 * that stops the loading indicator and switches between the content and error panels. A static
 * instance lets other code reach the popup and web view methods.
 */
using mivanor.Class;
using mivanor.Interface;
using vellaNixCore;
using Plugin.Messaging;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using static mivanor.Class.clsCompInfo;
using System.Timers;
using Timer = System.Timers.Timer;
using System.Windows.Input;
using mivanor.AppResources;

namespace mivanor.Pages.Nav
{
    using vellaNixCore = global::vellaNixCore.vellaNixCore;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPageDetail : ContentPage
    {
        /// <summary>
        /// Creates the command on first call and returns that same instance afterwards, so a bound
        /// refresh control keeps one command object.
        /// </summary>
        public ICommand RefreshCommand()
        {
            return refreshCommand ?? (refreshCommand = new Command(async () => await ExecuteRefreshCommand()));
        }

        private async Task ExecuteRefreshCommand()
        {
            // IsBusy comes from Page; while it is set, a refresh request is dropped.
            if (IsBusy)
                return;
            // Both web views reload only when the polling page reports online; offline, nothing
            // happens and no message is shown.
            if (DataPollingPage.GetInstance().IsOnline())
            {
                trOnlineStoreWV.Reload();
                trScanResultWV.Reload();
            }
        }

        private ICommand refreshCommand;
        public string strResult = string.Empty;
        private string strAnnouncementUrl = string.Empty;

        /// <summary>
        /// Set to the most recently constructed page; GetInstance returns null until a page has
        /// been built.
        /// </summary>
        private static MainPageDetail _instance;

        ViewModels.BannerAdvViewModel BannerViewModel;
        ViewModels.BannerAdvViewModel PromoViewModel;
        /// <summary>
        /// Defaults to false, so the constructor shows the main view and loads its contents unless
        /// the flag is set first.
        /// </summary>
        bool isWebView;
        public MainPageDetail()
        {
            InitializeComponent();
            Title = sInfo.strMainCompanyName;
            _instance = this;
            // Both view models are created before OnPageLoad because trLoadMainView runs
            // BannerViewModel's load command and trPopOutAnnouncement uses PromoViewModel.
            trBannerAdvSL.BindingContext = BannerViewModel = new ViewModels.BannerAdvViewModel();
            trPromoAdvSL.BindingContext = PromoViewModel = new ViewModels.BannerAdvViewModel();
            trWebViewOKPage.IsVisible = isWebView;
            trMainViewPage.IsVisible = !isWebView; 
            OnPageLoad();
            trOnlineStoreWV.Navigated += trOnlineStoreWV_Navigated;
            var tgrgrClosePop = new TapGestureRecognizer();
            tgrgrClosePop.Tapped += (s, e) => { OntrClosePopIVClicked(); };
            trClosePopupIV.GestureRecognizers.Add(tgrgrClosePop);
            var tgrgrRetry = new TapGestureRecognizer();
            tgrgrRetry.Tapped += (s, e) => { OntrRetryLBClicked(); };
            trTryAgainLB.GestureRecognizers.Add(tgrgrRetry);
            var tgrgrphone = new TapGestureRecognizer();
            tgrgrphone.Tapped += (s, e) => { OntrCallSLClicked(); };
            trCallSL.GestureRecognizers.Add(tgrgrphone);
            var tgrgremail = new TapGestureRecognizer();
            tgrgremail.Tapped += (s, e) => { OntrEmailSLClicked(); };
            trEmailSL.GestureRecognizers.Add(tgrgremail);
            // Passing false means the popup opens only if the startup-news flag is still "yes".
            trPopOutAnnouncement(false);
            trScanResultWV.IsVisible = false;
            trScanResultWV.Navigated += TrScanResultWV_Navigated;
        }

        private void OnPageLoad()
        {
            AnnouncementPopup.IsVisible = false;
            if (isWebView)
            {
                trLoadWebView();
            }
            else
            {
                trLoadMainView();
            }
        }

        private void trLoadWebView()
        {
            trOnlineStoreWV.Source = @"http://appnews.example/appnews/G0001/M100002/templates/";
            trLoadingIndicator.IsRunning = true;
            LoadingView.IsVisible = false;
            // Clears cookies through a platform service registered with DependencyService, so the
            // embedded page begins without cookies from earlier sessions.
            DependencyService.Get<IClearCookies>().Clear();
        }

        private void trLoadMainView()
        {
            // Colours come from hex strings on App; a string that is not valid hex makes
            // Color.FromHex fail here.
            trMainView.BackgroundColor = Color.FromHex(App.strBarColorLight);
            trOurServicesLabel.TextColor = Color.FromHex(App.strBarColorDark);
            trBizHoursLabel.TextColor = Color.FromHex(App.strBarColorDark);
            trEmailLabel.TextColor = Color.FromHex(App.strBarColorDark);
            trCallLabel.TextColor = Color.FromHex(App.strBarColorDark);
            trBuinessHoursDesTV.TextColor = Color.FromHex(App.strBarColor);
            trEmailLB.TextColor = Color.FromHex(App.strBarColor);
            trEmailDesTV.TextColor = Color.FromHex(App.strBarColor);
            trCall1TV.TextColor = Color.FromHex(App.strBarColor);
            trCall2TV.TextColor = Color.FromHex(App.strBarColor);

            BannerViewModel.LoadItemsCommand.Execute("shop");
            trCompanyNameLB.Text = sInfo.strMainCompanyName;
            clsCompInfo _CompInfo;
            // The registration number is read from the company entry under this key; a missing
            // entry or an empty number hides the label, otherwise it appears in parentheses, e.g.
            // "12345" becomes "(12345)".
            if (vellaNixCore.dicComInfo.TryGetValue("M100005", out _CompInfo))
            {
                string strComReg = _CompInfo.regNo;
                if (string.IsNullOrEmpty(strComReg))
                {
                    trCompanyRegLB.IsVisible = false;
                } else
                {
                    trCompanyRegLB.Text = "(" + strComReg + ")";
                }
            } else
            {
                trCompanyRegLB.IsVisible = false;
            }

            trServicesLB.Text = sInfo.strMSServices;
            trBuinessHoursDesTV.Text = sInfo.strMSBizHours;
            trEmailLB.Text = sInfo.strMSEmail;
            // Each phone row is hidden when its number is empty, so a company with only one number
            // shows one row.
            if (string.IsNullOrEmpty(sInfo.strMSHp1))
            {
                trCall1SL.IsVisible = false;
            } else
            {
                trCall1TV.Text = sInfo.strMSHp1;
                trCall1NameTV.Text = "(" + sInfo.strMSHp1Name + ")";
            }
            if (string.IsNullOrEmpty(sInfo.strMSHp2))
            {
                trCall2SL.IsVisible = false;
            } else
            {
                trCall2TV.Text = sInfo.strMSHp2;
                trCall2NameTV.Text = "(" + sInfo.strMSHp2Name + ")";
            }
        }

        async void OntrCallSLClicked()
        {
            var phoneDialer = CrossMessaging.Current.PhoneDialer;
            if (phoneDialer.CanMakePhoneCall)
            {
                string action;
                // The sheet offers one button when the second name is empty and two otherwise;
                // null names are shown as empty buttons.
                if (string.IsNullOrEmpty(sInfo.strMSHp2Name))
                {
                    action = await DisplayActionSheet(AppResources.AppResources.MakeACall, AppResources.AppResources.Cancel, null, sInfo.strMSHp1Name??"");
                }
                else
                {
                    action = await DisplayActionSheet(AppResources.AppResources.MakeACall, AppResources.AppResources.Cancel, null, sInfo.strMSHp1Name??"", sInfo.strMSHp2Name??"");
                }
                // The chosen button text is matched against the names, first name first. With
                // names "Sales" and "Support", tapping "Support" fails the first test and dials
                // strMSHp2. Cancel or dismissal returns text that matches neither name, so no call
                // is made.
                if (action == (sInfo.strMSHp1Name??""))
                {
                    phoneDialer.MakePhoneCall(sInfo.strMSHp1);
                } else if (action == (sInfo.strMSHp2Name??""))
                {
                    phoneDialer.MakePhoneCall(sInfo.strMSHp2);
                }
            } else
            {
                braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, AppResources.AppResources.DeviceNotSupport));
            }
        }

        void OntrEmailSLClicked()
        {
            try
            {
                // The address is taken from the label that trLoadMainView filled from strMSEmail;
                // a malformed address makes the Uri constructor throw, and that error is shown in
                // an alert.
                Xamarin.Essentials.Launcher.OpenAsync(new Uri("mailto:" + trEmailLB.Text));
            } catch (Exception eError)
            {
                braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, eError.Message));
            }
        }

        void Facebook_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Opens the page through the app's URI scheme; an exception is reported as the app
                // not being found.
                Xamarin.Essentials.Launcher.OpenAsync(new Uri("fb://page/Example Business Page"));
            }
            catch (Exception exc)
            {
                braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, AppResources.AppResources.FacebookNotFound));
            }
        }

        void TrScanResultWV_Navigated(object sender, WebNavigatedEventArgs e)
        {
            // When offline, only an alert is shown and the loading indicator is left as it was.
            if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                trLoadingIndicator.IsRunning = false;
                LoadingView.IsVisible = false;
                // Any navigation result on this view brings it to the front in place of the online
                // store view.
                trOnlineStoreWV.IsVisible = false;
                trScanResultWV.IsVisible = true;
                switch (e.Result)
                {
                    // Cancel, Failure and Timeout all show the error panel; only Success shows the
                    // web content.
                    case WebNavigationResult.Cancel:
                        trWebViewOKPage.IsVisible = false;
                        trErrorPage.IsVisible = true;
                        break;
                    case WebNavigationResult.Failure:
                        trWebViewOKPage.IsVisible = false;
                        trErrorPage.IsVisible = true;
                        break;
                    case WebNavigationResult.Success:
                        trWebViewOKPage.IsVisible = true;
                        trErrorPage.IsVisible = false;
                        break;
                    case WebNavigationResult.Timeout:
                        trWebViewOKPage.IsVisible = false;
                        trErrorPage.IsVisible = true;
                        break;
                }
            }
            else
            {
                braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, AppResources.AppResources.DataConnection));
            }
        }

        void trOnlineStoreWV_Navigated(object sender, WebNavigatedEventArgs e)
        {
            if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                trLoadingIndicator.IsRunning = false;
                LoadingView.IsVisible = false;
                // Follows the same result mapping as the scan view handler but leaves which web
                // view is visible unchanged.
                switch (e.Result)
                {
                    case WebNavigationResult.Cancel:
                        trWebViewOKPage.IsVisible = false;
                        trErrorPage.IsVisible = true;
                        break;
                    case WebNavigationResult.Failure:
                        trWebViewOKPage.IsVisible = false;
                        trErrorPage.IsVisible = true;
                        break;
                    case WebNavigationResult.Success:
                        trWebViewOKPage.IsVisible = true;
                        trErrorPage.IsVisible = false;
                        break;
                    case WebNavigationResult.Timeout:
                        trWebViewOKPage.IsVisible = false;
                        trErrorPage.IsVisible = true;
                        break;
                }
            }
            else
            {
                braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, AppResources.AppResources.DataConnection));
            }
        }

        /// <summary>
        /// Reloads only the online store view; the loading overlay stays up until
        /// trOnlineStoreWV_Navigated hides it.
        /// </summary>
        void OntrRetryLBClicked()
        {
            if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                LoadingView.IsVisible = true;
                trLoadingIndicator.IsRunning = true;
                trOnlineStoreWV.Reload();
            }
            else
            {
                braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, AppResources.AppResources.DataConnection));
            }
        }

        public static MainPageDetail GetInstance()
        {
            return _instance;
        }

        public void trPopOutAnnouncement(bool isClicked)
        {
            // A tap opens the popup when promotions exist; otherwise it shows a "Not available"
            // toast.
            if (isClicked)
            {
                if (vellaNixCore.dicPromo.Count > 0)
                {
                    AnnouncementPopup.IsVisible = true;
                    PromoViewModel.LoadItemsCommand.Execute("promo");
                } else
                {
                    AnnouncementPopup.IsVisible = false;
                    if (isClicked)
                    {
                        Plugin.Toast.CrossToastPopUp.Current.ShowToastMessage("Not available");
                    }
                }
            }
            else
            {
                // The automatic path runs only once: setting the shared flag to "no" stops later
                // calls with false, including from a newly built page, from opening the popup
                // again.
                if (vellaNixCore.strLoadStartupNews == "yes")
                {
                    vellaNixCore.strLoadStartupNews = "no";
                    if (vellaNixCore.dicPromo.Count > 0)
                    {
                        AnnouncementPopup.IsVisible = true;
                        PromoViewModel.LoadItemsCommand.Execute("promo");
                    }
                    else
                    {
                        AnnouncementPopup.IsVisible = false;
                        if (isClicked)
                        {
                            Plugin.Toast.CrossToastPopUp.Current.ShowToastMessage("Not available");
                        }
                    }
                }
            }
        }

        void OntrClosePopIVClicked()
        {
            trHideAnnouncement();
        }

        public void trHideAnnouncement()
        {
            AnnouncementPopup.IsVisible = false;
        }

        /// <summary>
        /// Turns on the loading overlay before swapping views; TrScanResultWV_Navigated turns it
        /// off once the new address finishes loading.
        /// </summary>
        public void trShowWebView(string result)
        {
            trLoadingIndicator.IsRunning = true;
            LoadingView.IsVisible = true;
            trHideAnnouncement();
            trOnlineStoreWV.IsVisible = false;
            trScanResultWV.IsVisible = true;
            // The string is converted implicitly to a URL source, which starts navigation in
            // trScanResultWV.
            trScanResultWV.Source = result;
        }
    }
}
