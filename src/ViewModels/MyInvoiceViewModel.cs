/*
 * Lists the current user's invoices for the date range chosen on MyInvoicePage. The load command
 * converts the page's start and end dates from day/month/year to year-month-day and builds a
 * semicolon-separated request string. It stores that string and the action name in shared
 * vellaNixCore fields and sends them through trSendToG1Server. The data line of the reply is split
 * into records, and each record becomes an InvoiceItem with a fixed invoice image; a failed send
 * is shown as an alert.
 */
using mivanor.Class;
using mivanor.Pages;
using vellaNixCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using static vellaNixCore.vellaNixCore;
using static mivanor.braviNexClass;

namespace mivanor.ViewModels
{
    class MyInvoiceViewModel : BaseViewModel
    {
        private ObservableCollection<InvoiceItem> _Items;
        public ObservableCollection<InvoiceItem> Items
        {
            get { return _Items; }
            set
            {
                if (object.Equals(_Items, value))
                    return;

                _Items = value;
                OnPropertyChanged("Items");
            }
        }

        private Command _LoadItemsCommand;
        public Command LoadItemsCommand
        {
            get { return _LoadItemsCommand; }
            set
            {
                if (object.Equals(_LoadItemsCommand, value))
                    return;

                _LoadItemsCommand = value;
                OnPropertyChanged("LoadItemsCommand");
            }
        }

        public MyInvoiceViewModel()
        {
            Items = new ObservableCollection<InvoiceItem>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        private async Task ExecuteLoadItemsCommand()
        {
            // Ignores repeat requests while a load is running; any exception is shown to the user
            // and IsBusy is always reset in finally.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                Items.Clear();

                // Reads static fields of MyInvoicePage, so the page must set both dates before the
                // command runs.
                string strDateFrom = trChangeDateFormat(MyInvoicePage.strStartDate);
                string strDateTo = trChangeDateFormat(MyInvoicePage.strEndDate);

                await trPreviewInvoiceExecution(strDateFrom, strDateTo);
            }
            catch (Exception ex)
            {
                braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, ex.Message));
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Pads the day and month to two digits and puts the parts in reverse order, keeping the
        /// year as typed; a day of 5 becomes 05, while 15 stays as it is. Input with fewer than two
        /// slashes throws IndexOutOfRangeException, which the caller shows as an alert.
        /// </summary>
        private string trChangeDateFormat(string strInput)
        {
            //Input : 22/4/2022
            //Output : 2022-04-22
            string[] strInputArray = new string[] { };
            strInputArray = strInput.Split('/');
            if (strInputArray[0].Length == 1)
            {
                strInputArray[0] = "0" + strInputArray[0];
            }
            if (strInputArray[1].Length == 1)
            {
                strInputArray[1] = "0" + strInputArray[1];
            }
            return strInputArray[2] + "-" + strInputArray[1] + "-" + strInputArray[0];
        }

        private async Task<string> trPreviewInvoiceExecution(string strDateFrom, string strDateTo)
        {
            List<string> strInvoiceList = new List<string>();
            string strReturn = string.Empty;

            // The request goes through shared static fields, not through arguments, so strAction
            // and strRemark are both set before trSendToG1Server runs.
            vellaNixCore.vellaNixCore.strAction = "custGetInvoiceInfo";
            strReturn = trSearchFilter(strDateFrom, strDateTo);

            if (!strReturn.StartsWith("Error"))
            {
                vellaNixCore.vellaNixCore.strRemark = strReturn;

                // The send runs on a worker thread through Task.Run, and the reply is written back
                // to strReturn before this await completes.
                await Task.Run(async () =>
                {
                    strReturn = await vellaNixCore.vellaNixCore.trSendToG1Server(15);
                });

                string[] strLVProcessArray = new string[] { };
                if (strReturn.StartsWith("Done"))
                {
                    // Among the reply's lines, the last one containing "data:" wins; if no line
                    // does, the whole reply is split below instead.
                    strLVProcessArray = strReturn.Split('\n');
                    for (int i = 0; i < strLVProcessArray.Length; i++)
                    {
                        if (strLVProcessArray[i].Contains("data:"))
                        {
                            strReturn = strLVProcessArray[i];
                        }
                    }

                    // Part 0 is the header before the first ';' and is skipped; each later part is
                    // one invoice record. Example: "data:;A;B" gives 3 parts and the two records A
                    // and B.
                    strLVProcessArray = strReturn.Split(';');
                    if (strLVProcessArray.Length > 1)
                    {
                        for (int i = 1; i < strLVProcessArray.Length; i++)
                        {
                            strInvoiceList.Add(strLVProcessArray[i]);
                        }

                        // The count covers every part, header included, so two records report
                        // "Loaded 3 items".
                        strReturn = "Done: Loaded " + strLVProcessArray.Length.ToString() + " items!";
                    }
                    else
                    {
                        // A reply with no ';' gives no records; this message is returned but not
                        // shown, because the alert below covers only a failed send.
                        strReturn = "Error: Invalid data to put in list!";
                    }

                    if (strReturn.StartsWith("Done"))
                    {
                        foreach (var item in strInvoiceList)
                        {
                            // A record is reqNo|merchantName|status|merchantId|date|amount. A date
                            // like "2022-04-22_10:00" is shown only up to the '_'. A record with
                            // fewer than six fields throws IndexOutOfRangeException; the caller
                            // shows it, and the rows already added stay in the list.
                            string[] strData = item.Split('|');
                            string strReqNo = string.Empty;
                            string strStatus = string.Empty;
                            string strMerchName = string.Empty;
                            string strItemDt = string.Empty;
                            string strItemAmt = string.Empty;

                            if (strData.Length != 0)
                            {
                                strReqNo = strData[0];
                                strMerchName = strData[1];
                                strStatus = strData[2];
                                strItemDt = strData[4];
                                if (strItemDt.Contains("_"))
                                {
                                    strItemDt = strItemDt.Split('_')[0];
                                }
                                strItemAmt = strData[5];
                            }

                            //Image
                            byte[] imageBytes = System.Convert.FromBase64String(braviNexClass.strImageInvoice);
                            // The fixed invoice image is decoded again for each record, and the
                            // stream lambda reuses that record's bytes.
                            ImageSource PhotoSource = ImageSource.FromStream(() => new MemoryStream(imageBytes));

                            // InvoiceSub puts the date and the merchant name on two lines; the
                            // merchant id in field 3 is not shown.
                            InvoiceItem row = new InvoiceItem
                            {
                                InvoiceImageSource = PhotoSource,
                                InvoiceMain = strReqNo,
                                InvoiceSub = strItemDt + "\n" + strMerchName,
                                InvoiceStatus = strStatus,
                                InvoiceAmount = strItemAmt
                            };
                            Items.Add(row);
                        }
                    }
                }
                else
                {
                    // Only a reply that does not start with Done raises an alert here; the method
                    // still returns normally.
                    braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert("Error", strReturn));
                }
            }

            return strReturn;
        }

        /// <summary>
        /// Builds the request as key=value pairs joined by ';'. status, docId and reportType are
        /// fixed, and the user and merchant ids come from shared session fields. Example: the
        /// output starts "dateFrom=&lt;from&gt;;dateTo=&lt;to&gt;;status=nil;custId=" and ends
        /// ";docId=nil;reportType=iListing".
        /// </summary>
        private string trSearchFilter(string strDateFrom, string strDateTo)
        {
            string strStatus = string.Empty;
            string strSearchUserId = string.Empty;
            string strTargetID = string.Empty;
            string strDocId = string.Empty;
            string strReportType = string.Empty;

            strStatus = "nil";
            strSearchUserId = vellaNixCore.vellaNixCore.strUserId;
            strTargetID = vellaNixCore.vellaNixCore.strMercId;
            strDocId = "nil";
            strReportType = "iListing";

            return "dateFrom=" + strDateFrom + ";dateTo=" + strDateTo + ";status=" + strStatus +
            ";custId=" + strSearchUserId + ";targetId=" + strTargetID + ";docId=" + strDocId + ";reportType=" + strReportType;
        }

    }
}
