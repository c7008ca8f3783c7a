/*
 * Shows a date-filtered invoice list and opens a detail page for the invoice the user taps. The
 * two date pickers are formatted as dd/MM/yyyy into the static strStartDate and strEndDate
 * properties just before the view model's load command runs, both when the page appears and when
 * Search is pressed with a valid range. Tapping a row calls trGetDetails, which shows a loading
 * alert while trGetInvoiceDetails sets vellaNixCore's static action, item and remark fields and
 * then sends the request. The reply text then goes either to the detail page or into an error
 * alert.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using mivanor.AppResources;
using mivanor.Class;
using mivanor.Pages.Nav;
using mivanor.ViewModels;
using InteractiveAlert;
using Microsoft.AppCenter.Crashes;
using Plugin.Toast;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;




namespace mivanor.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyInvoicePage : ContentPage
	{
		private MyInvoiceViewModel viewModel;

		public MyInvoicePage()
		{
			InitializeComponent();

            // Runs after InitializeComponent, since trSearchBut is only assigned once the XAML has
            // loaded.
            trInitView();

			BindingContext = viewModel = new MyInvoiceViewModel();

           
            trStartDate.Date = DateTime.Now;
            trEndDate.Date = DateTime.Now;
        }
        /// <summary>
        /// Static, so each instance of this page writes the same two values.
        /// </summary>
        public static string strStartDate { get; set; } = string.Empty;
        public static string strEndDate { get; set; } = string.Empty;
        
 
        private void trInitView()
		{
            trSearchBut.BackgroundColor = Color.FromHex(App.strBarColor);
        }


        private void TrHomeIV_Clicked(object sender, EventArgs e)
		{
			Navigation.PushModalAsync(new NavigationPage(new MainPage()) { BarBackgroundColor = Color.FromHex(App.strBarColor), BarTextColor = Color.White });
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
            // Re-read on every appearance so a reload always uses the pickers' current dates.
            strStartDate = trStartDate.Date.ToString("dd/MM/yyyy");
            strEndDate = trEndDate.Date.ToString("dd/MM/yyyy");
            viewModel.LoadItemsCommand.Execute(null);

        }


        private async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
		{
			// Returns early for anything that is not an InvoiceItem, including the null selection
			// raised when the selection is cleared below.
			if (!(args.SelectedItem is InvoiceItem item))
				return;

            string strGetDetails = await trGetDetails(item.InvoiceMain);

            // Any result that does not start with the Error resource text is treated as detail
            // text and passed to the detail page.
            if (!strGetDetails.StartsWith(AppResources.AppResources.Error))
            {
                await Navigation.PushAsync(new MyInvoiceDetailPage(strGetDetails));
            }
            else
            {

                braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, strGetDetails));
            }




            try
            {
                // Clearing the selection lets the same row be tapped again to reopen its details.
                if (MyInvoiceListView.SelectedItem != null)
                {
                    MyInvoiceListView.SelectedItem = null;

                }
            }
            catch (Exception)
            {

            }
        }


        void trSearchBut_OnClick(System.Object sender, System.EventArgs e)
        {

            // Equal dates are accepted, which gives a one-day range.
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


        #region g1Cloud Function

        private async Task<string> trGetDetails(string strDocNo)
        {
            string strReturn = string.Empty;

            var loadingConfig = braviNexClass.trShowLoadingAlert(AppResources.AppResources.GettingInvoiceDetail, "");

            var alert = braviNexClass.trShowInteractive(loadingConfig);

            // The request runs on a worker thread, and the alert is disposed only after it
            // finishes.
            await Task.Run(async () =>
            {
                strReturn = await trGetInvoiceDetails(strDocNo);
            });

            alert.Dispose();

            return strReturn;
        }

        private async Task<string> trGetInvoiceDetails(string strDocNo)
        {
            string strResult = String.Empty;
            string[] strArray = new string[] { };

            vellaNixCore.vellaNixCore.strAction = "custGetInvoiceInfo";
            vellaNixCore.vellaNixCore.strPItem = strDocNo;
            // Semicolon-separated key=value pairs, with nil for unused filters. For example, docId
            // carries the invoice number and reportType=iDetail.
            vellaNixCore.vellaNixCore.strRemark = "dateFrom=nil;dateTo=nil;status=nil;custId=" + vellaNixCore.vellaNixCore.strUserId + ";targetId=" + vellaNixCore.vellaNixCore.strMercId + ";docId=" + strDocNo + ";reportType=iDetail;opt=nil";

            strResult = await vellaNixCore.vellaNixCore.trSendToG1Server(15);

            // A reply that contains "Done" but does not start with it skips both branches and is
            // returned unchanged.
            if ((strResult.Contains("Done")))
            {
                if (strResult.StartsWith("Done"))
                {
                    strArray = strResult.Split('\n');

                    // The last line containing "data:" wins. If there is none, strResult stays the
                    // whole reply.
                    for (int i = 0; i < strArray.Length; i++)
                    {
                        if (strArray[i].Contains("data:"))
                        {
                            strResult = strArray[i];
                        }
                    }

                    if (strResult.Contains('|'))
                    {
                        strArray = strResult.Split('|');
                        // The eighth pipe-separated field is Base64-decoded, and each _break_
                        // marker becomes a CRLF line break.
                        strResult = vellaNixCore.vellaNixCore.trDecodeFromBase64(strArray[7]);
                        strResult = strResult.Replace("_break_", "\r\n");
                        
                    }
                    else
                    {
                        strResult = AppResources.AppResources.FailToProcessDetail;
                    }


                    return strResult;
                }
            }
            else
            {
                // A reply with no "Done" anywhere becomes the InvalidTicketItem message.
                strResult = AppResources.AppResources.InvalidTicketItem;
            }


            return strResult;

        }

        #endregion





    }
}
