/*
 * Loads the signed-in customer's sales orders for the date range chosen on MyOrderPage and exposes
 * them as a bindable list. LoadItemsCommand runs ExecuteLoadItemsCommand, which blocks overlapping
 * runs with IsBusy, clears Items, reorders both dates and calls trPreviewOrderExecution. That
 * method builds a semicolon-separated filter with trSearchFilter, puts the action and filter on
 * the shared vellaNixCore state, sends the request and parses the reply into OrderItem rows. A
 * reply that does not start with "Done" is shown as an alert there, while thrown exceptions are
 * caught and shown by the load method.
 */
using mivanor.Class;
using mivanor.Pages;
using vellaNixCore;
using InteractiveAlert;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace mivanor.ViewModels
{
    using vellaNixCore = global::vellaNixCore.vellaNixCore;
    class MyOrderViewModel: BaseViewModel
    {
        public ObservableCollection<OrderItem> Items
        {
            get
            {
                return _Items;
            }
            set
            {
                // Raises no change notification when the same collection instance is assigned
                // again.
                if (object.Equals(_Items, value))
                    return;
                _Items = value;
                OnPropertyChanged("Items");
            }
        }

        public Command LoadItemsCommand
        {
            get
            {
                return _LoadItemsCommand;
            }
            set
            {
                if (object.Equals(_LoadItemsCommand, value))
                    return;
                _LoadItemsCommand = value;
                OnPropertyChanged("LoadItemsCommand");
            }
        }

        public MyOrderViewModel()
        {

            Items = new ObservableCollection<OrderItem>();

            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        async Task ExecuteLoadItemsCommand()
        {
            // A second trigger while a load is running returns at once, so Items is not cleared
            // while it is being filled.
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                Items.Clear();

                // The start and end dates are read from static fields on MyOrderPage each time a
                // load runs.
                string strLoadFrom = trChangeDateFormat(MyOrderPage.strStartDate);
                string strLoadTo = trChangeDateFormat(MyOrderPage.strEndDate);

                // Failures here are shown by the catch, as the alert inside the call shows a
                // failed reply.
                await trPreviewOrderExecution(strLoadFrom, strLoadTo);
            }
            catch (Exception ex)
            {
                // Any exception from reordering, sending, parsing or base64 decoding ends up here
                // and is shown with its message.
                braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, ex.Message));
            }
            finally
            {
                // Reset in finally so one failed load does not block every later load.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Splits on '/', pads the first two parts to two digits and returns them in reverse order
        /// joined by '-', so "7/9/X" becomes "X-09-07"; the third part is never padded, and input
        /// with fewer than three parts throws IndexOutOfRangeException.
        /// </summary>
        private string trChangeDateFormat(string strInput)
        {
            string[] strSplit = new string[] { };
            strSplit = strInput.Split('/');

            if (strSplit[0].Length == 1)
                strSplit[0] = "0" + strSplit[0];

            if (strSplit[1].Length == 1)
                strSplit[1] = "0" + strSplit[1];

            return strSplit[2] + "-" + strSplit[1] + "-" + strSplit[0];
        }

        /// <summary>
        /// Returns a status string, which ExecuteLoadItemsCommand ignores; rows go straight into
        /// Items.
        /// </summary>
        private async Task<string> trPreviewOrderExecution(string strDateFrom, string strDateTo)
        {
            List<string> strOrderList = new List<string>();

            string strReturn = string.Empty;

            // strAction and strRemark are static fields on vellaNixCore, so both must be set
            // before trSendToG1Server runs.
            vellaNixCore.strAction = "custGetSalesOrderInfo";

            strReturn = trSearchFilter(strDateFrom, strDateTo);

            if (!strReturn.StartsWith("Error"))
            {
                vellaNixCore.strRemark = strReturn;

                // The send runs on a thread-pool task and strReturn is only read after that task
                // is awaited.
                await Task.Run(async () =>
                {
                    strReturn = await vellaNixCore.trSendToG1Server(15);
                });

                string[] strSplit = new string[] { };

                if (strReturn.StartsWith("Done"))
                {
                    // The reply is split into lines, and the last line that contains "data:"
                    // replaces strReturn; if none does, the whole reply is parsed as it is.
                    strSplit = strReturn.Split('\n');

                    for (int i = 0; i < strSplit.Length; i++)
                    {
                        if (strSplit[i].Contains("data:"))
                        {
                            strReturn = strSplit[i];
                        }
                    }

                    // The first ';' segment holds the "data:" prefix and is skipped, as are empty
                    // segments, so "data:x;A|..;B|..;" yields the two records A and B.
                    strSplit = strReturn.Split(';');

                    if (strSplit.Length > 1)
                    {
                        for (int i = 1; i < strSplit.Length; i++)
                        {
                            if (string.IsNullOrEmpty(strSplit[i]))
                                continue;
                            strOrderList.Add(strSplit[i]);
                        }

                        // The message uses strSplit.Length, which also counts the prefix and empty
                        // segments, so the example above reports 4.
                        strReturn = "Done: Loaded " + strSplit.Length.ToString() + " items!";
                    }
                    else
                    {
                        // A data line with no ';' at all has no order records.
                        strReturn = "Error: Invalid data to put in list!";
                    }

                    if (strReturn.StartsWith("Done"))
                    {
                        foreach (string strOrder in strOrderList)
                        {
                            // Record fields are '|'-separated: 0 is the order id, 1 the owner, 2
                            // the status, 4 the document date, and the optional 5 is the value; a
                            // record with fewer than five fields is still added with empty text.
                            string[] strSplit2 = strOrder.Split('|');

                            string strOID = string.Empty, strOwner = string.Empty, strStatus = string.Empty,
                                strDocDate = string.Empty, strValue = string.Empty;

                            if (strSplit2.Length >= 5)
                            {
                                strOID = strSplit2[0];
                                strOwner = strSplit2[1];
                                strStatus = strSplit2[2];
                                strDocDate = strSplit2[4];
                                // Only the text before the first '_' is kept for the date.
                                if (strDocDate.Contains("_"))
                                    strDocDate = strDocDate.Split('_')[0];
                                if (strSplit2.Length > 5)
                                    strValue = strSplit2[5];
                            }

                            // Every row shows the same image from braviNexClass.strImageOrder,
                            // decoded again for each row; invalid base64 throws FormatException.
                            Byte[] imageBytes = Convert.FromBase64String(braviNexClass.strImageOrder);
                            // The factory returns a fresh MemoryStream each time the image is
                            // read, so a stream that has already been read is never reused.
                            ImageSource imageSrc = ImageSource.FromStream(() =>
                            {
                                return new System.IO.MemoryStream(imageBytes);
                            });

                            // OrderSub puts the date and the owner on two lines.
                            Items.Add(new OrderItem { OrderImageSource = imageSrc, OrderMain = strOID, OrderSub = strDocDate + "\n" + strOwner, OrderStatus = strStatus, OrderAmount = strValue });
                        }
                    }
                }
                else
                {
                    // A reply that does not start with "Done" is shown to the user and then
                    // returned as it is.
                    InteractiveAlertConfig config = braviNexClass.trShowErrorAlert("Error", strReturn);
                    trShowInteractive(config);
                }
            }

            return strReturn;
        }

        /// <summary>
        /// Builds key=value pairs joined by ';' with status and docId fixed to "nil" and reportType
        /// "iListing", taking the customer and merchant ids from vellaNixCore; values are inserted
        /// without escaping.
        /// </summary>
        private string trSearchFilter(string strDateFrom, string strDateTo)
        {
            string strSelected = string.Empty, strCustomerId = string.Empty,
                strMerchantId = string.Empty, strDocId = string.Empty, strReportType = string.Empty;

            strSelected = "nil";

            strCustomerId = vellaNixCore.strUserId;
            strMerchantId = vellaNixCore.strMercId;
            strDocId = "nil";
            strReportType = "iListing";

            //Open Search Filter
            return "dateFrom=" + strDateFrom + ";dateTo=" + strDateTo + ";status=" + strSelected + ";custId=" + strCustomerId + ";targetId=" + strMerchantId + ";docId=" + strDocId + ";reportType=" + strReportType;
        }

        private IDisposable trShowInteractive(InteractiveAlertConfig config)
        {
            return InteractiveAlerts.Instance.ShowAlert(config);
        }

        /// <summary>
        /// Backing fields for the notifying properties above.
        /// </summary>
        ObservableCollection<OrderItem> _Items;
        Command _LoadItemsCommand;
    }
}
