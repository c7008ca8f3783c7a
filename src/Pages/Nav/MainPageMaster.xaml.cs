/*
 * Drives the app's slide-out navigation menu. On construction it picks a resource culture from
 * flags in Application.Current.Properties, fills every menu label from AppResources in that
 * culture, loads an icon from the first entry of vellaNixCore.dicMenu and attaches a tap
 * recognizer to each row. Section headers such as Home, Ordering or Payment expand and collapse
 * their sub-menus in place by flipping visibility flags. Leaf rows push a new page onto this
 * page's Navigation stack or call into the detail and main pages. The culture has to be set before
 * trInitView runs, because the labels are copied as plain strings at that point.
 */
using System;
using System.Linq;
using mivanor.AppResources;
using mivanor.Class;
using vellaNixCore;
using Plugin.Permissions;
using Plugin.Toast;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Plugin.Share;
using Plugin.Share.Abstractions;

namespace mivanor.Pages.Nav
{
    using vellaNixCore = global::vellaNixCore.vellaNixCore;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPageMaster : ContentPage
    {
        #region Initial Setup
        /// <summary>
        /// Builds the side menu. It sets the resource culture, fills the localized labels, loads
        /// the menu icon, sets the platform margin and wires one tap handler per row.
        /// </summary>
        public MainPageMaster()
        {
            InitializeComponent();
            // Only the presence of each key is tested, never its stored value. The checks run in
            // order, so if both the English and Chinese flags exist, English wins. With no flag at
            // all, the culture falls back to en-US.
            if (Application.Current.Properties.ContainsKey("IsLanguageIsEnglish"))
            {
                AppResources.AppResources.Culture = new System.Globalization.CultureInfo("en-US");
            }
            else if (Application.Current.Properties.ContainsKey("IsLanguageIsChinese"))
            {
                AppResources.AppResources.Culture = new System.Globalization.CultureInfo("zh-Hans");
            }
            else if (Application.Current.Properties.ContainsKey("IsLanguageIsMalay"))
            {
                AppResources.AppResources.Culture = new System.Globalization.CultureInfo("ms");
            }
            else
            {
                AppResources.AppResources.Culture = new System.Globalization.CultureInfo("en-US");
            }
            // Read after the culture is set, so the menu title comes out in the chosen language.
            Title = AppResources.AppResources.Menu;
            // The fade is posted to the main thread. The icon is made fully transparent first and
            // then animated to full opacity with FadeTo's default duration, so the image fades in
            // instead of appearing at once.
            Device.BeginInvokeOnMainThread(async () =>
            {
                trMenuIcon.Opacity = 0;
                await trMenuIcon.FadeTo(1);
            });
            // Labels are read from AppResources here, in the culture chosen above.
            trInitView();
            trLoadMenuImg();
            // Only iOS and Android are matched. On iOS a 25-unit top margin pushes the icon down,
            // Android gets a zero margin, and any other platform keeps the margin from the XAML.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    trMenuIcon.Margin = new Thickness(0, 25, 0, 0);
                    break;
                case Device.Android:
                    trMenuIcon.Margin = new Thickness(0, 0, 0, 0);
                    break;
            }

            // Each row's StackLayout gets its own TapGestureRecognizer. Section headers reach
            // their toggle methods through lambdas that drop the sender and event args, while rows
            // wired with named handlers receive those arguments directly.
            var trHome_Tap = new TapGestureRecognizer();
            trHome_Tap.Tapped += (s, e) => {
                OnHomeClicked();
            };
            trHomeSL.GestureRecognizers.Add(trHome_Tap);

            var trOrdering_Tap = new TapGestureRecognizer();
            trOrdering_Tap.Tapped += (s, e) => {
                OnOrderingClicked();
            };
            trOrderingSL.GestureRecognizers.Add(trOrdering_Tap);

            var trPayment_Tap = new TapGestureRecognizer();
            trPayment_Tap.Tapped += (s, e) => {
                OnPaymentClicked();
            };
            trPaymentSL.GestureRecognizers.Add(trPayment_Tap);

            var trUserControl_Tap = new TapGestureRecognizer();
            trUserControl_Tap.Tapped += (s, e) => {
                OnUserControlClicked();
            };
            trUserControlSL.GestureRecognizers.Add(trUserControl_Tap);

            var trCustomerService_Tap = new TapGestureRecognizer();
            trCustomerService_Tap.Tapped += (s, e) => {
                OnCustomerServiceClicked();
            };
            trCustomerServiceSL.GestureRecognizers.Add(trCustomerService_Tap);

            var trDeveloperInfo_Tap = new TapGestureRecognizer();
            trDeveloperInfo_Tap.Tapped += (s, e) => {
                OnDeveloperInfoClicked();
            };
            trDeveloperInfoSL.GestureRecognizers.Add(trDeveloperInfo_Tap);

            var trAnnouncement_Tap = new TapGestureRecognizer();
            trAnnouncement_Tap.Tapped += (s, e) => {
                OnAnnouncementClicked();
            };
            trAnnouncementSL.GestureRecognizers.Add(trAnnouncement_Tap);

            var trOnlineStore_Tap = new TapGestureRecognizer();
            trOnlineStore_Tap.Tapped += (s, e) => {
                OnlineStoreClicked();
            };
            trOnlineStoreSL.GestureRecognizers.Add(trOnlineStore_Tap);
            var trLocation_Tap = new TapGestureRecognizer();
            trLocation_Tap.Tapped += (s, e) => {
                OnLocationClicked();
            };
            trLocationSL.GestureRecognizers.Add(trLocation_Tap);

            var trProductMenuTap = new TapGestureRecognizer();
            trProductMenuTap.Tapped += ProductMenu_Tapped;
            trProductMenuSL.GestureRecognizers.Add(trProductMenuTap);

            var trMyCartTap = new TapGestureRecognizer();
            trMyCartTap.Tapped += Mycart_Tapped;
            trMyCartSL.GestureRecognizers.Add(trMyCartTap);

            var trMyOrderTap = new TapGestureRecognizer();
            trMyOrderTap.Tapped += Myorder_Tapped;
            trMyOrderSL.GestureRecognizers.Add(trMyOrderTap);

            var trMyReceiptTap = new TapGestureRecognizer();
            trMyReceiptTap.Tapped += Myreceipt_Tapped;
            trMyReceiptSL.GestureRecognizers.Add(trMyReceiptTap);

            var trCreditCard_Tap = new TapGestureRecognizer();
            trCreditCard_Tap.Tapped += (s, e) => {
                OnCreditCardClicked();
            };
            trCreditCardSL.GestureRecognizers.Add(trCreditCard_Tap);

            var trEwalletTap = new TapGestureRecognizer();
            trEwalletTap.Tapped += Ewallet_Tapped;
            trEwalletQRSL.GestureRecognizers.Add(trEwalletTap);

            var trScannerTap = new TapGestureRecognizer();
            trScannerTap.Tapped += Scanner_Tapped;
            trScannerSL.GestureRecognizers.Add(trScannerTap);

            var trShare_Tap = new TapGestureRecognizer();
            trShare_Tap.Tapped += Share_Tapped;
            trShareSL.GestureRecognizers.Add(trShare_Tap);

            var trSettingTap = new TapGestureRecognizer();
            trSettingTap.Tapped += Setting_Tapped;
            trSettingSL.GestureRecognizers.Add(trSettingTap);

            var trWhatsapp_Tap = new TapGestureRecognizer();
            trWhatsapp_Tap.Tapped += (s, e) => {
                OnWhatsappClicked();
            };
            trWhatsappSL.GestureRecognizers.Add(trWhatsapp_Tap);
            var trCall_Tap = new TapGestureRecognizer();
            trCall_Tap.Tapped += (s, e) => {
                OnCallClicked();
            };
            trCallSL.GestureRecognizers.Add(trCall_Tap);
            var trAbout_Tap = new TapGestureRecognizer();
            trAbout_Tap.Tapped += (s, e) => {
                OnAboutClicked();
            };
            trAboutSL.GestureRecognizers.Add(trAbout_Tap);
        }
        /// <summary>
        /// Copies each localized string into its label once. A later culture change does not reach
        /// these labels unless this method runs again.
        /// </summary>
        void trInitView()
        {
            trHomeLB.Text = AppResources.AppResources.Home;
            trAnnouncementLB.Text = AppResources.AppResources.Announcement;
            trCompanyInfoLB.Text = AppResources.AppResources.CompanyInfo;
            trNavigationLB.Text = AppResources.AppResources.Navigation;
            trOrderingLB.Text = AppResources.AppResources.Products;
            trProductMenuLB.Text = AppResources.AppResources.ProductMenu;
            trCartControlLB.Text = AppResources.AppResources.CartControl;
            trOrderListingLB.Text = AppResources.AppResources.OrderListing;
            trOrderHistoryLB.Text = AppResources.AppResources.OrderHistory;
            trPaymentLB.Text = AppResources.AppResources.Payment;
            trCreditCardLB.Text = AppResources.AppResources.CreditCard;
            trEwalletQRLB.Text = AppResources.AppResources.EwalletQR;
            trUserControlLB.Text = AppResources.AppResources.UserControl;
            trShareLB.Text = AppResources.AppResources.Share;
            trSettingLB.Text = AppResources.AppResources.Setting;
            trNotificationLB.Text = AppResources.AppResources.Notification;
            trCustomerServiceLB.Text = AppResources.AppResources.CustomerService;
            trFeedbackLB.Text = AppResources.AppResources.Feedback;
            trCarelineLB.Text = AppResources.AppResources.Careline;
            trDeveloperInfoLB.Text = AppResources.AppResources.DeveloperInfo;
            trAboutLB.Text = AppResources.AppResources.About;
            // The logout button's colour is parsed from the hex string in App.strBarColor. Its
            // visibility reflects the login state at the moment the menu is built.
            trLogoutBtn.BackgroundColor = Color.FromHex(App.strBarColor);
            trLogoutBtn.IsVisible = trCheckForLoggedIn();
        }
        /// <summary>
        /// Shows the image of the first entry in vellaNixCore.dicMenu as the menu icon. An empty
        /// dictionary skips the assignment, and any exception inside the block is swallowed; in
        /// both cases the icon keeps whatever source it already had.
        /// </summary>
        void trLoadMenuImg()
        {
            try
            {
                if (vellaNixCore.dicMenu.Count > 0)
                {
                    // FirstOrDefault on a dictionary takes whichever pair enumerates first, which
                    // is not a sorted key order.
                    var clsAdvItem = vellaNixCore.dicMenu.FirstOrDefault();
                    trMenuIcon.Source = clsAdvItem.Value.image;
                }
            }
            catch
            {

            }
        }
        #endregion
        #region Event Control
        /// <summary>
        /// Toggles the Home sub-menu. The sub-menu's IsVisible is the only state kept; the up arrow
        /// mirrors it and the down arrow shows the opposite, so one tap expands and the next
        /// collapses. The following toggle methods use the same pattern with their own sub-menu and
        /// arrow controls.
        /// </summary>
        void OnHomeClicked()
        {
            if (trHomeMenuSL.IsVisible)
            {
                trHomeMenuSL.IsVisible = false;
                trHomeUpIV.IsVisible = false;
                trHomeDownIV.IsVisible = true;
            }
            else
            {
                trHomeMenuSL.IsVisible = true;
                trHomeUpIV.IsVisible = true;
                trHomeDownIV.IsVisible = false;

            }
        }
        /// <summary>
        /// Same expand and collapse toggle, applied to the ordering sub-menu and its arrows.
        /// </summary>
        void OnOrderingClicked()
        {
            if (trOrderingMenuSL.IsVisible)
            {
                trOrderingMenuSL.IsVisible = false;
                trOrderUpIV.IsVisible = false;
                trOrderDownIV.IsVisible = true;
            }
            else
            {
                trOrderingMenuSL.IsVisible = true;
                trOrderUpIV.IsVisible = true;
                trOrderDownIV.IsVisible = false;

            }
        }
        /// <summary>
        /// Same toggle for the payment sub-menu; the credit card and e-wallet rows inside it
        /// navigate on their own taps.
        /// </summary>
        void OnPaymentClicked()
        {
            if (trPaymentMenuSL.IsVisible)
            {
                trPaymentMenuSL.IsVisible = false;
                trPaymentUpIV.IsVisible = false;
                trPaymentDownIV.IsVisible = true;
            }
            else
            {
                trPaymentMenuSL.IsVisible = true;
                trPaymentUpIV.IsVisible = true;
                trPaymentDownIV.IsVisible = false;

            }
        }
        void OnUserControlClicked()
        {
            if (trUserControlMenuSL.IsVisible)
            {
                trUserControlMenuSL.IsVisible = false;
                trUserControlUpIV.IsVisible = false;
                trUserControlDownIV.IsVisible = true;
            }
            else
            {
                trUserControlMenuSL.IsVisible = true;
                trUserControlUpIV.IsVisible = true;
                trUserControlDownIV.IsVisible = false;

            }
        }
        void OnCustomerServiceClicked()
        {
            if (trCustomerServiceMenuSL.IsVisible)
            {
                trCustomerServiceMenuSL.IsVisible = false;
                trCustomerServiceUpIV.IsVisible = false;
                trCustomerServiceDownIV.IsVisible = true;
            }
            else
            {
                trCustomerServiceMenuSL.IsVisible = true;
                trCustomerServiceUpIV.IsVisible = true;
                trCustomerServiceDownIV.IsVisible = false;

            }
        }
        /// <summary>
        /// Same toggle as the other sections, but on expand it first asks trNavSV to bring the last
        /// child of trMenuSL into view before showing the developer info sub-menu.
        /// </summary>
        void OnDeveloperInfoClicked()
        {
            if (trDeveloperInfoMenuSL.IsVisible)
            {
                trDeveloperInfoMenuSL.IsVisible = false;
                trDeveloperInfoUpIV.IsVisible = false;
                trDeveloperInfoDownIV.IsVisible = true;
            }
            else
            {
                var lastChild = trMenuSL.Children.LastOrDefault();
                if (lastChild != null)
                {
                    // The scroll is started but not awaited, so the sub-menu becomes visible right
                    // away while the scroll animation runs. With no children there is nothing to
                    // scroll to, and only the toggle happens.
                    trNavSV.ScrollToAsync(lastChild, ScrollToPosition.MakeVisible, true);
                }
                trDeveloperInfoMenuSL.IsVisible = true;
                trDeveloperInfoUpIV.IsVisible = true;
                trDeveloperInfoDownIV.IsVisible = false;

            }
        }
        /// <summary>
        /// Opens the announcement pop-out on the detail page, then closes the menu through the main
        /// page. Both pages are reached through their GetInstance accessors, in that order.
        /// </summary>
        void OnAnnouncementClicked()
        {
            MainPageDetail.GetInstance().trPopOutAnnouncement(true);
            MainPage.GetInstance().trHideMenu();
        }
        /// <summary>
        /// Pushes a company info page onto this page's navigation stack. The leaf rows below work
        /// the same way, each pushing a fresh instance of its own target page on every tap.
        /// </summary>
        async void OnlineStoreClicked()
        {
            await Navigation.PushAsync(new CompanyInfoPage());
        }
        async void OnLocationClicked()
        {
            await Navigation.PushAsync(new CompanyNavigationPage());
        }
        private async void ProductMenu_Tapped(object sender, EventArgs e)
        {
            // The product category page opens only when vellaNixCore.SplashCategory holds at least
            // one entry. Otherwise a short toast says no product was found, and no navigation
            // happens.
            if (vellaNixCore.SplashCategory.Count > 0)
            {
                await Navigation.PushAsync(new ProductCategoryCollectionPage());
            }
            else
            {
                CrossToastPopUp.Current.ShowToastMessage("No product found.", Plugin.Toast.Abstractions.ToastLength.Short);
            }
        }
        private async void Mycart_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new MyCartPage());
        }
        private async void Myorder_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new MyOrderPage());
        }
        private async void Myreceipt_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new MyInvoicePage());
        }
        async void OnCreditCardClicked()
        {
            // This row opens PaymentPage with the string "manual" as its constructor argument.
            await Navigation.PushAsync(new PaymentPage("manual"));
        }
        private async void Ewallet_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new EwalletPage());
        }
        private async void Scanner_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new QrScannerPage());
        }
        /// <summary>
        /// Routes by login state: a logged-in user goes to the profile page, and anyone else goes
        /// to the login page. The check runs on every call, so a change in login state takes effect
        /// on the next invocation.
        /// </summary>
        async void OnProfileClicked()
        {
            if (trCheckForLoggedIn())
            {
                await Navigation.PushAsync(new ProfilePage());
            }
            else
            {
                await Navigation.PushAsync(new LoginPage());
            }
        }
        #endregion
    }
}
