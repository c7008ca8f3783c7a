/*
 * Acts as the Xamarin.Forms application object. It loads default values and opens a navigation
 * stack rooted at DataPollingPage. On start it sets up the platform notification manager,
 * subscribes a push handler and starts App Center with Push, Analytics and Crashes. On resume it
 * lets a pending e-wallet transaction refresh its status.
 */
using mivanor.Interface;
using mivanor.Pages;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Push;

namespace mivanor
{
    public partial class App : Application
    {
        /// <summary>
        /// Dark, base and light shades of the bar colour as hex strings, readable by any page
        /// through App.
        /// </summary>
        public static string strBarColorDark { get; } = "#11364d";
        public static string strBarColor { get; } = "#1a5276";
        public static string strBarColorLight { get; } = "#eaf2f8";

        public App()
        {
            InitializeComponent();
            // Runs before the first page is created, so the defaults are loaded when
            // DataPollingPage is constructed.
            vellaNixCore.vellaNixCore.trLoadDefaultVariable();
            MainPage = new NavigationPage(new mivanor.Pages.DataPollingPage());
        }

        protected override void OnStart()
        {
            // DependencyService returns null when no platform implementation is registered, and
            // this call would then throw.
            DependencyService.Get<INotificationManager>().Initialize();

            // The handler is attached before AppCenter.Start configures the SDK, once per launch.
            if (!AppCenter.Configured)
            {
                Microsoft.AppCenter.Push.Push.PushNotificationReceived += (sender, e) =>
                {
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                    }
                    else if (Device.RuntimePlatform == Device.Android)
                    {
                        // Data-only pushes, with no title and no message, have their custom data
                        // flattened into quoted pairs, e.g. id=5, type=x gives "id" : "5","type" :
                        // "x".
                        if (string.IsNullOrEmpty(e.Title) && string.IsNullOrEmpty(e.Message))
                        {
                            IList<string> customKeyValues = new List<string>();
                            foreach (var item in e.CustomData)
                            {
                                customKeyValues.Add("\"" + item.Key + "\" : \"" + item.Value + "\"");
                            }
                            var formattedString = string.Join(",", customKeyValues);
                        }
                        else {
                            // Pushes with a title or message go to the shared DataPollingPage
                            // instance, which raises them as a local notification.
                            DataPollingPage objDataPollingPage = DataPollingPage.GetInstance();
                            objDataPollingPage.trGenerateLocalNotification(e.Title, e.Message, e.CustomData);
                        }
                    }

                };
            }

            // Handle when your app starts
            AppCenter.Start("android={android-app-secret};" + "ios={ios-app-secret};", typeof(Push), typeof(Analytics), typeof(Crashes));
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Both checks are needed, so a status check runs only while a transaction is in
            // progress and the QR page instance exists.
            if (EwalletPage.isTransactionStart && EwalletQRPage.GetInstance() != null)
            {
                EwalletQRPage.GetInstance().trCheckForTransactionStatus();
            }
        }
    }
}
