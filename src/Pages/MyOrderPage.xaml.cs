/*
 * Lists a customer's orders within a chosen date range and opens a detail page for a tapped order.
 * The picked dates are written as dd/MM/yyyy strings into the static strStartDate and strEndDate
 * before the view model's LoadItemsCommand runs, both on appearing and on search. Tapping an order
 * calls trGetDetails, which shows a loading alert while trGetOrderDetails sets static request
 * fields on vellaNixCore, sends the request and extracts the detail text. That text is then either
 * pushed to MyOrderDetailPage or shown as an error alert, depending on its content.
 */
using mivanor.AppResources;
using mivanor.Class;
using InteractiveAlert;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mivanor.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyOrderPage: ContentPage
    {
        /// <summary>
        /// Kept static so code outside this page can read the range, e.g. 5 March 2024 is stored as
        /// "05/03/2024".
        /// </summary>
        public static string strStartDate { set; get; } = string.Empty;
        public static string strEndDate { set; get; } = string.Empty;
        global::mivanor.ViewModels.MyOrderViewModel viewModel;

        public MyOrderPage()
        {
            InitializeComponent();
            trInitView();

            // viewModel must be set here, because OnAppearing and the search button both execute
            // its command.
            BindingContext = viewModel = new mivanor.ViewModels.MyOrderViewModel();
            // Both pickers start at today, so the first load covers a single day.
            trStartDate.Date = DateTime.Now;
            trEndDate.Date = DateTime.Now;
        }

        private void trInitView()
        {
            trSearchBut.BackgroundColor = Color.FromHex(App.strBarColor);
        }

        private void TrHomeIV_Clicked(object sender, EventArgs e)
        {
            Navigation.PushModalAsync(new NavigationPage(new mivanor.Pages.Nav.MainPage()) { BarBackgroundColor = Color.FromHex(App.strBarColor), BarTextColor = Color.White });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The range is rewritten on every appearance, so returning from the detail page
            // reloads with the current picker dates.
            strStartDate = trStartDate.Date.ToString("dd/MM/yyyy");
            strEndDate = trEndDate.Date.ToString("dd/MM/yyyy");
            viewModel.LoadItemsCommand.Execute(null);
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            // Deselection events give a null SelectedItem, so the cast yields null and the handler
            // returns early.
            var item = args.SelectedItem as OrderItem;
            if (item == null)
                return;

            string result = await trGetDetails(item.OrderMain);
            // Server failures start with "Error"; the local failures are the two localized messages.
            if (!result.StartsWith("Error") && result != AppResources.AppResources.FailToProcessDetail && result != AppResources.AppResources.InvalidTicketItem)
            {
                await Navigation.PushAsync(new MyOrderDetailPage(result));
            }
            else
            {
                braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert("Error", result));
            }

            // Manually deselect item.
            try
            {
                if (MyOrderListView.SelectedItem != null)
                {
                    // Clearing the selection lets the same order be tapped again, and it re-enters
                    // this handler with a null item.
                    MyOrderListView.SelectedItem = null;
                }
            }
            catch (Exception)
            {
            }
        }

        private void trSearchBut_OnClick(object sender, EventArgs e)
        {
            // Equal dates pass, while a start after the end only shows the invalid-range alert and
            // keeps the previous list.
            if (trStartDate.Date <= trEndDate.Date)
            {
                strStartDate = trStartDate.Date.ToString("dd/MM/yyyy");
                strEndDate = trEndDate.Date.ToString("dd/MM/yyyy");
                viewModel.LoadItemsCommand.Execute(null);
            }
            else
            {
                braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, AppResources.AppResources.InvalidDateRange));
            }
        }

        private async Task<string> trGetDetails(string strDocNo)
        {
            string strReturn = string.Empty;
            InteractiveAlertConfig alertConfig = braviNexClass.trShowLoadingAlert(AppResources.AppResources.GettingInvoiceDetail, "");
            IDisposable handle = braviNexClass.trShowInteractive(alertConfig);
            // The request runs off the UI thread, and strReturn is read only after this await
            // completes.
            await Task.Run(async () =>
            {
                strReturn = await trGetOrderDetails(strDocNo);
            });
            // Disposing the handle closes the loading alert.
            handle.Dispose();

            return strReturn;
        }

        /// <summary>
        /// Returns the decoded detail text, InvalidTicketItem when the reply lacks "Done", or
        /// FailToProcessDetail when the data line has no '|'. A reply that contains "Done" without
        /// starting with it is returned unchanged.
        /// </summary>
        private async Task<string> trGetOrderDetails(string strDocNo)
        {
            string strGetResult = string.Empty;
            string[] data;

            // The request is set up through static fields on vellaNixCore, so these assignments
            // must all happen before trSendToG1Server, which has no parameters for them.
            vellaNixCore.vellaNixCore.strAction = "custGetSalesOrderInfo";
            string strUserId = vellaNixCore.vellaNixCore.strUserId;
            // The customer and document ids are also recorded in MyOrderDetailPage's static
            // fields.
            MyOrderDetailPage.strCustID = strUserId;
            MyOrderDetailPage.strDocID = strDocNo;
            vellaNixCore.vellaNixCore.strRemark = "dateFrom=nil;dateTo=nil;status=nil;custId=" +
                    strUserId + ";targetId=" + vellaNixCore.vellaNixCore.strMercId + ";docId=" + strDocNo + ";reportType=iDetail";

            strGetResult = await vellaNixCore.vellaNixCore.trSendToG1Server(15);
            if (strGetResult.Contains("Done"))
            {
                if (strGetResult.StartsWith("Done"))
                {
                    data = strGetResult.Split('\n');
                    // The last line containing "data:" wins, and if no line matches, the whole
                    // reply goes on to the '|' check.
                    for (int i = 0; i < data.Length; i++)
                    {
                        if (data[i].Contains("data:"))
                        {
                            strGetResult = data[i];
                        }
                    }
                    if (strGetResult.Contains('|'))
                    {
                        data = strGetResult.Split('|');
                        // The field at index 7 of the '|'-split line is base64-decoded, so the
                        // line needs at least eight fields.
                        strGetResult = vellaNixCore.vellaNixCore.trDecodeFromBase64(data[7]);
                        // "_break_" markers become CRLF line breaks.
                        strGetResult = strGetResult.Replace("_break_", "\r\n");
                    }
                    else
                    {
                        strGetResult = AppResources.AppResources.FailToProcessDetail;
                    }
                }
            }
            else
            {
                strGetResult = AppResources.AppResources.InvalidTicketItem;
            }
            return strGetResult;
        }
    }
}
