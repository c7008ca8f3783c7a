/*
 * Displays company contact details and turns them into actions. The constructor builds the layout,
 * binds a banner view model to the banner area, attaches tap handlers to the call and email areas,
 * then fills the page through trLoadMainView. Colours come from App's hex colour strings, and text
 * comes from sInfo and a dicComInfo entry. Tapping call offers an action sheet of contact names
 * and dials the matching number. Tapping email opens a mailto link built from the email label's
 * text.
 */
using Plugin.Messaging;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mivanor.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompanyInfoPage : ContentPage
    {
        /// <summary>
        /// Held as a field so trLoadMainView can run its load command on the same instance the
        /// constructor binds.
        /// </summary>
        private ViewModels.BannerAdvViewModel BannerViewModel;

        public CompanyInfoPage()
        {
            InitializeComponent();
            Title = sInfo.strMainCompanyName;
            // One instance serves as both the binding context and the field, so the command
            // executed later updates the bound banner.
            trAdvSL.BindingContext = BannerViewModel = new ViewModels.BannerAdvViewModel();

            TapGestureRecognizer trCallSLFrameClickedRecognizer = new TapGestureRecognizer();
            trCallSLFrameClickedRecognizer.Tapped += (s, e) =>
            {
                this.OntrCallSLClicked();
            };
            trCallSL.GestureRecognizers.Add(trCallSLFrameClickedRecognizer);

            TapGestureRecognizer trEmailSLFrameClickedRecognizer = new TapGestureRecognizer();
            trEmailSLFrameClickedRecognizer.Tapped += (s, e) =>
            {
                this.OntrEmailSLClicked();
            };
            trEmailSL.GestureRecognizers.Add(trEmailSLFrameClickedRecognizer);

            // Runs last because it reads named elements created by InitializeComponent and needs
            // BannerViewModel to be set.
            trLoadMainView();
        }

        private void trLoadMainView()
        {
            // The light colour goes to the background, the dark colour to headings and the plain
            // bar colour to values, each parsed by Color.FromHex.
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

            //Load Banner Adv
            if (vellaNixCore.vellaNixCore.dicShop.Count <= 0)
            {
                // The banner is hidden when there are no shop entries, but the "shop" load command
                // below still runs either way.
                trAdvSL.IsVisible = false;
            }
            BannerViewModel.LoadItemsCommand.Execute("shop");

            trCompanyNameLB.Text = sInfo.strMainCompanyName;
            // A found entry with regNo "12345" shows "(12345)". A missing entry or an empty regNo
            // hides the label instead.
            if (vellaNixCore.vellaNixCore.dicComInfo.TryGetValue("M100005", out Class.clsCompInfo sCompInfo))
            {
                string strRegNo = sCompInfo.regNo;
                if (string.IsNullOrEmpty(strRegNo))
                {
                    trCompanyRegLB.IsVisible = false;
                }
                else
                {
                    trCompanyRegLB.Text = "("+strRegNo+")";
                }
            }
            else
            {
                trCompanyRegLB.IsVisible = false;
            }

            trServicesLB.Text = sInfo.strMSServices;
            trBuinessHoursDesTV.Text = sInfo.strMSBizHours;
            trEmailLB.Text = sInfo.strMSEmail;
            // Each phone row is hidden when its number is empty. Otherwise it shows the number
            // plus its contact name in parentheses.
            if (string.IsNullOrEmpty(sInfo.strMSHp1))
            {
                trCall1SL.IsVisible = false;
            }
            else
            {
                trCall1TV.Text = sInfo.strMSHp1;
                trCall1NameTV.Text = "(" + sInfo.strMSHp1Name + ")";
            }
            if (string.IsNullOrEmpty(sInfo.strMSHp2))
            {
                trCall2SL.IsVisible = false;
            }
            else
            {
                trCall2TV.Text = sInfo.strMSHp2;
                trCall2NameTV.Text = "(" + sInfo.strMSHp2Name + ")";
            }
        }

        private async void OntrCallSLClicked()
        {
            var phoneDialer = CrossMessaging.Current.PhoneDialer;
            if (phoneDialer.CanMakePhoneCall)
            {
                string strOption;
                // With no second contact name, only the first name is offered. Otherwise both
                // names become buttons.
                if (string.IsNullOrEmpty(sInfo.strMSHp2Name))
                {
                    strOption = await this.DisplayActionSheet(AppResources.AppResources.MakeACall, AppResources.AppResources.Cancel, null, new string[] { sInfo.strMSHp1Name ?? "" });
                }
                else
                {
                    strOption = await this.DisplayActionSheet(AppResources.AppResources.MakeACall, AppResources.AppResources.Cancel, null, new string[] {sInfo.strMSHp1Name??"", sInfo.strMSHp2Name??""});
                }
                // DisplayActionSheet returns the chosen button's text, so it is compared with the
                // names using the same "" substitution used to build the buttons. Choosing Cancel
                // matches neither name, so nothing is dialled.
                if (strOption == (sInfo.strMSHp1Name ?? ""))
                {
                    phoneDialer.MakePhoneCall(sInfo.strMSHp1, null);
                }
                else if (strOption == (sInfo.strMSHp2Name ?? ""))
                {
                    phoneDialer.MakePhoneCall(sInfo.strMSHp2, null);
                }
            }
            else
            {
                // Reached when the device reports it cannot place calls.
                braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, AppResources.AppResources.DeviceNotSupport));
            }
        }

        private void OntrEmailSLClicked()
        {
            try
            {
                // The address is read from the label text set in trLoadMainView, so it is whatever
                // strMSEmail held at load time.
                Xamarin.Essentials.Launcher.OpenAsync(new Uri("mailto:" + trEmailLB.Text));
            }
            catch (Exception)
            {
            }
        }
    }
}
