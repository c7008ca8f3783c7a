/*
 * Builds the slide-out navigation menu entirely in code: a header image above a scrollable column
 * of collapsible sections, with a logout button at the end. InitializeComponent assembles each
 * section from the static factory helpers below and stores the views it will need again in
 * instance fields. Every section pairs a header row with a submenu StackLayout that starts hidden.
 * Each header row holds two arrow images, with only the down arrow shown at first, matching the
 * collapsed submenu.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using mivanor.AppResources;
using Plugin.Connectivity;
using AppRes = mivanor.AppResources.AppResources;

namespace mivanor.Pages.Nav
{
    public partial class MainPageMaster : ContentPage
    {
        /// <summary>
        /// Text colour for every section header label made by CreateHeaderLabel.
        /// </summary>
        private static readonly Color HeaderColor = Color.FromRgb(39, 72, 160);

        /// <summary>
        /// Each field is assigned exactly once inside InitializeComponent, so all of them stay null
        /// until it has run.
        /// </summary>
        private StackLayout trMainViewSL;
        private Image trMenuIcon;
        private ScrollView trNavSV;
        private StackLayout trMenuSL;
        private StackLayout trHomeSL;
        private Label trHomeLB;
        private Image trHomeDownIV;
        private Image trHomeUpIV;
        private StackLayout trHomeMenuSL;
        private StackLayout trAnnouncementSL;
        private Label trAnnouncementLB;
        private StackLayout trOnlineStoreSL;
        private Label trCompanyInfoLB;
        private StackLayout trLocationSL;
        private Label trNavigationLB;
        private StackLayout trOrderingSL;
        private Label trOrderingLB;
        private Image trOrderDownIV;
        private Image trOrderUpIV;
        private StackLayout trOrderingMenuSL;
        private StackLayout trProductMenuSL;
        private Label trProductMenuLB;
        private StackLayout trMyCartSL;
        private Label trCartControlLB;
        private StackLayout trMyOrderSL;
        private Label trOrderListingLB;
        private StackLayout trMyReceiptSL;
        private Label trOrderHistoryLB;
        private StackLayout trPaymentSL;
        private Label trPaymentLB;
        private Image trPaymentDownIV;
        private Image trPaymentUpIV;
        private StackLayout trPaymentMenuSL;
        private StackLayout trCreditCardSL;
        private Label trCreditCardLB;
        private StackLayout trEwalletQRSL;
        private Label trEwalletQRLB;
        private StackLayout trUserControlSL;
        private Label trUserControlLB;
        private Image trUserControlDownIV;
        private Image trUserControlUpIV;
        private StackLayout trUserControlMenuSL;
        private StackLayout trScannerSL;
        private Label trQRScannerLB;
        private StackLayout trShareSL;
        private Label trShareLB;
        private StackLayout trSettingSL;
        private Label trSettingLB;
        private StackLayout trNotificationSL;
        private Label trNotificationLB;
        private StackLayout trCustomerServiceSL;
        private Label trCustomerServiceLB;
        private Image trCustomerServiceDownIV;
        private Image trCustomerServiceUpIV;
        private StackLayout trCustomerServiceMenuSL;
        private StackLayout trWhatsappSL;
        private Label trFeedbackLB;
        private StackLayout trCallSL;
        private Label trCarelineLB;
        private StackLayout trDeveloperInfoSL;
        private Label trDeveloperInfoLB;
        private Image trDeveloperInfoDownIV;
        private Image trDeveloperInfoUpIV;
        private StackLayout trDeveloperInfoMenuSL;
        private StackLayout trAboutSL;
        private Label trAboutLB;
        private Button trLogoutBtn;

        /// <summary>
        /// Calling this a second time would rebuild every view, replace the page Content and
        /// subscribe the click handler again on a new button.
        /// </summary>
        private void InitializeComponent()
        {
            BackgroundColor = Color.White;
            Title = "Menu";

            trMenuIcon = new Image
            {
                Source = "menu_background.png",
                HeightRequest = 150,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Aspect = Aspect.Fill
            };

            // Home
            trHomeLB = CreateHeaderLabel(AppRes.Home);
            trHomeDownIV = CreateArrowImage("ic_down", true);
            trHomeUpIV = CreateArrowImage("ic_up", false);
            trHomeSL = CreateHeaderRow(trHomeLB, trHomeDownIV, trHomeUpIV);

            trAnnouncementLB = CreateItemLabel(AppRes.Announcement);
            trAnnouncementSL = CreateItemRow("announcement.png", trAnnouncementLB, true, new Thickness(10, 0, 10, 0));
            trCompanyInfoLB = CreateItemLabel(AppRes.CompanyInfo);
            trOnlineStoreSL = CreateItemRow("store.png", trCompanyInfoLB, true, new Thickness(10, 10, 10, 0));
            trNavigationLB = CreateItemLabel(AppRes.Navigation);
            trLocationSL = CreateItemRow("ic_maps.png", trNavigationLB, false, new Thickness(10, 10, 10, 0));
            trHomeMenuSL = new StackLayout
            {
                IsVisible = false,
                Children = { trAnnouncementSL, trOnlineStoreSL, trLocationSL }
            };

            var homeSection = new StackLayout
            {
                Margin = new Thickness(10, 5, 10, 0),
                Spacing = 2,
                Children = { trHomeSL, trHomeMenuSL, CreateSeparator() }
            };

            // Ordering
            trOrderingLB = CreateHeaderLabel("Product");
            trOrderDownIV = CreateArrowImage("ic_down", true);
            trOrderUpIV = CreateArrowImage("ic_up", false);
            trOrderingSL = CreateHeaderRow(trOrderingLB, trOrderDownIV, trOrderUpIV);

            trProductMenuLB = CreateItemLabel(AppRes.ProductMenu);
            trProductMenuSL = CreateItemRow("ic_productmenu.png", trProductMenuLB, true, new Thickness(10, 10, 10, 0));
            trCartControlLB = CreateItemLabel(AppRes.CartControl);
            trMyCartSL = CreateItemRow("cart.png", trCartControlLB, true, new Thickness(10, 10, 10, 0));
            trOrderListingLB = CreateItemLabel(AppRes.OrderListing);
            trMyOrderSL = CreateItemRow("orderlisting.png", trOrderListingLB, true, new Thickness(10, 10, 10, 0));
            trOrderHistoryLB = CreateItemLabel(AppRes.OrderHistory);
            trMyReceiptSL = CreateItemRow("ic_receipt.png", trOrderHistoryLB, true, new Thickness(10, 10, 10, 0));
            trOrderingMenuSL = new StackLayout
            {
                IsVisible = false,
                Children = { trProductMenuSL, trMyCartSL, trMyOrderSL, trMyReceiptSL }
            };

            var orderingSection = CreateSection(trOrderingSL, trOrderingMenuSL, CreateSeparator());

            // Payment
            trPaymentLB = CreateHeaderLabel(AppRes.Payment);
            trPaymentDownIV = CreateArrowImage("ic_down", true);
            trPaymentUpIV = CreateArrowImage("ic_up", false);
            trPaymentSL = CreateHeaderRow(trPaymentLB, trPaymentDownIV, trPaymentUpIV);

            trCreditCardLB = CreateItemLabel(AppRes.CreditCard);
            trCreditCardSL = CreateItemRow("ic_creditcard.png", trCreditCardLB, true, new Thickness(10, 0, 10, 0));
            trEwalletQRLB = CreateItemLabel(AppRes.EwalletQR);
            trEwalletQRSL = CreateItemRow("ic_qr.png", trEwalletQRLB, false, new Thickness(10, 10, 10, 0));
            trPaymentMenuSL = new StackLayout
            {
                IsVisible = false,
                Children = { trCreditCardSL, trEwalletQRSL }
            };

            var paymentSection = CreateSection(trPaymentSL, trPaymentMenuSL, CreateSeparator());

            // User control
            trUserControlLB = CreateHeaderLabel(AppRes.UserControl);
            trUserControlDownIV = CreateArrowImage("ic_down", true);
            trUserControlUpIV = CreateArrowImage("ic_up", false);
            trUserControlSL = CreateHeaderRow(trUserControlLB, trUserControlDownIV, trUserControlUpIV);

            trQRScannerLB = CreateItemLabel(AppRes.QRScanner);
            trScannerSL = CreateItemRow("ic_scanner.png", trQRScannerLB, true, new Thickness(10, 10, 10, 0));
            trShareLB = CreateItemLabel(AppRes.Share);
            trShareSL = CreateItemRow("ic_share.png", trShareLB, true, new Thickness(10, 10, 10, 0));
            trSettingLB = CreateItemLabel(AppRes.Setting);
            trSettingSL = CreateItemRow("ic_setting.png", trSettingLB, true, new Thickness(10, 10, 10, 0));
            trNotificationLB = CreateItemLabel(AppRes.Notification);
            trNotificationSL = CreateItemRow("ic_notification.png", trNotificationLB, false, new Thickness(10, 10, 10, 0));
            trUserControlMenuSL = new StackLayout
            {
                IsVisible = false,
                Children = { trScannerSL, trShareSL, trSettingSL, trNotificationSL }
            };

            var userControlSection = CreateSection(trUserControlSL, trUserControlMenuSL, CreateSeparator());

            // Customer service
            trCustomerServiceLB = CreateHeaderLabel(AppRes.Support);
            trCustomerServiceDownIV = CreateArrowImage("ic_down", true);
            trCustomerServiceUpIV = CreateArrowImage("ic_up", false);
            trCustomerServiceSL = CreateHeaderRow(trCustomerServiceLB, trCustomerServiceDownIV, trCustomerServiceUpIV);

            trFeedbackLB = CreateItemLabel(AppRes.Feedback);
            trWhatsappSL = CreateItemRow("ic_feedback.png", trFeedbackLB, true, new Thickness(10, 0, 10, 0));
            trCarelineLB = CreateItemLabel(AppRes.Careline);
            trCallSL = CreateItemRow("support.png", trCarelineLB, true, new Thickness(10, 10, 10, 0));
            trCustomerServiceMenuSL = new StackLayout
            {
                IsVisible = false,
                Children = { trWhatsappSL, trCallSL }
            };

            var customerServiceSection = CreateSection(trCustomerServiceSL, trCustomerServiceMenuSL, CreateSeparator());

            // Developer info
            trDeveloperInfoLB = CreateHeaderLabel(AppRes.DeveloperInfo);
            trDeveloperInfoDownIV = CreateArrowImage("ic_down", true);
            trDeveloperInfoUpIV = CreateArrowImage("ic_up", false);
            trDeveloperInfoSL = CreateHeaderRow(trDeveloperInfoLB, trDeveloperInfoDownIV, trDeveloperInfoUpIV);

            trAboutLB = CreateItemLabel(AppRes.About);
            trAboutSL = CreateItemRow("ic_about.png", trAboutLB, true, new Thickness(10, 10, 10, 0));
            trDeveloperInfoMenuSL = new StackLayout
            {
                IsVisible = false,
                Children = { trAboutSL }
            };

            var developerInfoSection = CreateSection(trDeveloperInfoSL, trDeveloperInfoMenuSL);

            // Logout
            trLogoutBtn = new Button
            {
                Text = "Logout",
                TextColor = Color.White,
                CornerRadius = 15,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(10, 10, 10, 10)
            };
            trLogoutBtn.Clicked += trLogoutBtn_Clicked;

            trMenuSL = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children =
                {
                    homeSection,
                    orderingSection,
                    paymentSection,
                    userControlSection,
                    customerServiceSection,
                    developerInfoSection,
                    trLogoutBtn
                }
            };

            trNavSV = new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = trMenuSL
            };

            trMainViewSL = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromRgb(248, 247, 239),
                Spacing = 0,
                Children = { trMenuIcon, trNavSV }
            };

            Content = trMainViewSL;
        }

        /// <summary>
        /// Children are added in argument order, so callers pass the header row first, then the
        /// submenu, then an optional separator; the developer info section passes no separator.
        /// With no arguments the result is an empty, margined StackLayout.
        /// </summary>
        private static StackLayout CreateSection(params View[] children)
        {
            var section = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(10, 5, 10, 0)
            };
            // Children is a collection property, so it is filled by adding each view rather than
            // being assigned.
            foreach (var child in children)
                section.Children.Add(child);
            return section;
        }

        /// <summary>
        /// The font size comes from Device.GetNamedSize, so it follows the platform's Medium size
        /// instead of a fixed number.
        /// </summary>
        private static Label CreateHeaderLabel(string text)
        {
            return new Label
            {
                Text = text,
                TextColor = HeaderColor,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
        }

        /// <summary>
        /// EndAndExpand pushes the 20 by 20 arrow to the right end of its horizontal header row,
        /// away from the label.
        /// </summary>
        private static Image CreateArrowImage(string source, bool visible)
        {
            return new Image
            {
                Source = source,
                IsVisible = visible,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 20,
                WidthRequest = 20
            };
        }

        /// <summary>
        /// Both arrows are always added; because only one of them is visible at a time, only one
        /// takes space at the row's right end.
        /// </summary>
        private static StackLayout CreateHeaderRow(Label label, Image downImage, Image upImage)
        {
            return new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Margin = new Thickness(10, 0, 10, 10),
                Children = { label, downImage, upImage }
            };
        }

        /// <summary>
        /// The 20-unit left margin separates the item text from the 32-unit icon that CreateItemRow
        /// places before it.
        /// </summary>
        private static Label CreateItemLabel(string text)
        {
            return new Label
            {
                Text = text,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(20, 0, 0, 0)
            };
        }

        /// <summary>
        /// When visible is false the row stays hidden even after its parent submenu is shown, until
        /// its own IsVisible is set to true. The caller's margin sets the row spacing: the first
        /// row of a section usually gets a top of 0 and later rows a top of 10.
        /// </summary>
        private static StackLayout CreateItemRow(string icon, Label label, bool visible, Thickness margin)
        {
            return new StackLayout
            {
                IsVisible = visible,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = margin,
                Children =
                {
                    new Image
                    {
                        // A new Image is created on every call, so icon views are never shared
                        // between rows.
                        Source = icon,
                        HeightRequest = 32,
                        WidthRequest = 32,
                        HorizontalOptions = LayoutOptions.Start
                    },
                    label
                }
            };
        }

        /// <summary>
        /// Each call returns a new 1-unit light grey BoxView, because a view can sit in only one
        /// parent layout and a single shared separator could not appear in several sections.
        /// </summary>
        private static BoxView CreateSeparator()
        {
            return new BoxView
            {
                BackgroundColor = Color.LightGray,
                HeightRequest = 1,
                Margin = new Thickness(0, 5, 0, 0)
            };
        }
    }
}
