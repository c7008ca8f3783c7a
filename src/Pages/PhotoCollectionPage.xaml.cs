/*
 * Lets the user choose print counts for photos of one paper size and type and saves them as one
 * cart line. On first appearance, trGetPhotoCol fills the static photo dictionary on vellaNixCore
 * from the server if it is empty, or resets every photo's count if it is not. It then restores
 * counts from any cart row with the same type and size, and binds a PhotoViewModel. Tapping the
 * add button checks the cart again and either adds or edits the line, sending the counts as Base64
 * JSON with the total and subtotal. The dictionary is static, so the counts stay on vellaNixCore
 * after this page closes, until the next load resets them.
 */
using mivanor.Class;
using mivanor.ViewModels;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mivanor.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoCollectionPage : ContentPage
    {
        /// <summary>
        /// Set to the most recently constructed page and never cleared here, so GetInstance keeps
        /// returning that page even after it has been popped.
        /// </summary>
        private static PhotoCollectionPage _instance;
        /// <summary>
        /// Paper size and type identify the cart line. The unit price stays text and is parsed only
        /// when a subtotal is computed. The action chooses the button label.
        /// </summary>
        string _strPaperSize = string.Empty, _strPaperType = string.Empty, _strProductName = string.Empty, _strUPrice = string.Empty, _strAction = string.Empty;
        /// <summary>
        /// Starts as the caller's value, but trGetPhotoCol replaces it with the restored total, or
        /// 0 when the cart has no matching line, before the view model is built.
        /// </summary>
        int _iToChoose = 0;

        public PhotoCollectionPage(string strPaperSize, string strPaperType, string strUprice, string strAction, int iToChoose, string strProductName)
        {
            // Must run before trInitView and the gesture setup below, because they use the named
            // elements it creates.
            InitializeComponent();

            _instance = this;

            _strPaperSize = strPaperSize;
            _strPaperType = strPaperType;
            _strProductName = strProductName;
            _strUPrice = strUprice;
            _strAction = strAction;
            _iToChoose = iToChoose;

            trInitView();
            Title = _strPaperSize + ", " + _strProductName;

            // Closing the enlarged image brings back the navigation bar that
            // trPhotoCV_SelectionChanged hid.
            TapGestureRecognizer ClosePopUpTap = new TapGestureRecognizer();
            trClosePopupIV.GestureRecognizers.Add(ClosePopUpTap);
            ClosePopUpTap.Tapped += (e, i) =>
            {
                NavigationPage.SetHasNavigationBar(this, true);
                trImageView.IsVisible = false;
            };

            TapGestureRecognizer AddToCartTap = new TapGestureRecognizer();
            trAddToCartSL.GestureRecognizers.Add(AddToCartTap);
            AddToCartTap.Tapped += AddToCart_Tapped;

            // Only the exact value "new" gets the add label; any other action shows Save.
            if (_strAction == "new")
            {
                trAddToCartLB.Text = AppResources.AppResources.AddToCart;
            }
            else
            {
                trAddToCartLB.Text = AppResources.AppResources.Save;
            }
        }

        /// <summary>
        /// Returns the page stored in _instance, or null if no page has been constructed yet.
        /// </summary>
        public static PhotoCollectionPage GetInstance() { return _instance; }

        private void trInitView()
        {
            // Uses the bar colour to match the enabled state; trEnableAddToCart switches it to
            // light grey while the button is disabled.
            trAddToCartSL.BackgroundColor = Color.FromHex(App.strBarColor);

            trEmptyViewReloadBtn.IsVisible = false;
        }

        protected override async void OnAppearing()
        {
            // Loaded on the first appearing only: coming back from the cart keeps the counts
            // picked and not yet added.
            if (!(BindingContext is PhotoViewModel))
                await trGetPhotoCol();
        }

        private async Task trGetPhotoCol()
        {
            // Stays empty when the dictionary already holds photos, because the server call is
            // skipped then.
            string strReturn = string.Empty;

            trEmptyViewReloadBtn.IsVisible = false;

            // The alert is disposed only at the end of this method, after the view model is bound.
            var loadingConfig = braviNexClass.trShowLoadingAlert("Getting Photo...", "");
            var loadingAlert = braviNexClass.trShowInteractive(loadingConfig);

            ///////////////////////////////////////////////

            //get picture cloud
            if (vellaNixCore.vellaNixCore.dicPhoto.Count <= 0)
            {
                // The request parameters are static fields on vellaNixCore, so all three
                // assignments must come before trSendToG1Server. Awaiting the task keeps the label
                // and alert updates below until the reply is in.
                await Task.Run(async () =>
                {
                    vellaNixCore.vellaNixCore.strAction = "custGetMercProductListSlave";
                    vellaNixCore.vellaNixCore.strRemark = vellaNixCore.vellaNixCore.strMercId;
                    vellaNixCore.vellaNixCore.strRef3 = vellaNixCore.vellaNixCore.strUserId;

                    strReturn = await vellaNixCore.vellaNixCore.trSendToG1Server(30);
                });

                // Any reply not starting with "Done" counts as a failure: the add button is
                // disabled, the reload button is shown and the reply text becomes the error
                // message. The cart check below still runs either way.
                if (strReturn.StartsWith("Done"))
                {
                    if (vellaNixCore.vellaNixCore.strListData.Count > 0)
                    {
                        string strproduct_code = string.Empty;
                        string strproduct_image = string.Empty;

                        foreach (string strData in vellaNixCore.vellaNixCore.strListData)
                        {
                            string[] strReturnData = strData.Split('|');
                            // Rows with 18 or fewer fields are ignored because index 18 holds the
                            // image; codes 2 and 3 hold the product code and description.
                            if (strReturnData.Count() > 18)
                            {
                                strproduct_code = strReturnData[2];
                                strproduct_image = strReturnData[18];
                                // New photos take this page's paper size and type and a zero
                                // count. A product code already in the dictionary makes Add throw.
                                vellaNixCore.vellaNixCore.dicPhoto.Add(strproduct_code, new Class.Photo { id = strproduct_code, strImage = strproduct_image, ordered = 0, strPaperSize = _strPaperSize, strPaperType = _strPaperType });
                            }
                        }

                    }
                    // The reload button shows when the reply is Done but no row had enough fields
                    // to become a photo.
                    if (vellaNixCore.vellaNixCore.dicPhoto.Count > 0)
                    {
                        trEmptyViewReloadBtn.IsVisible = false;
                    }
                    else
                    {
                        trEmptyViewReloadBtn.IsVisible = true;
                    }
                }
                else
                {
                    trEnableAddToCart(false);
                    trEmptyViewReloadBtn.IsVisible = true;
                    braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, strReturn));
                }
            }
            else
            {
                // Photos loaded for another page keep their images but take this page's size and
                // type.
                foreach (var x in vellaNixCore.vellaNixCore.dicPhoto)
                {
                    x.Value.strPaperSize = _strPaperSize;
                    x.Value.strPaperType = _strPaperType;

                    // A new order and an edit both start every photo at zero; the cart values
                    // below then set the quantities of the photos in the line.
                    x.Value.ordered = 0;
                }
            }
            ///////////////////////////////////////////////

            if (trCheckIfProductExistInCart(_strPaperSize, _strPaperType, out DataTable sqRowHash) == true)
            {
                // Only a new order warns with a toast; an edit expects the line to exist and loads
                // its counts without notice.
                if (_strAction == "new")
                {
                    Plugin.Toast.CrossToastPopUp.Current.ShowToastMessage("Product exist in cart.", Plugin.Toast.Abstractions.ToastLength.Long);
                }

                // Counts are summed over every matching row. For example, rows holding {"A":"2"}
                // and {"B":"3"} restore A=2 and B=3 with a total of 5. A code not in the
                // dictionary, or a count that isn't a number, is skipped and left out of the
                // total.
                int iRestoredQty = 0;
                for (int i = 0; i < sqRowHash.Rows.Count; i++)
                {
                    if (trParseJson(sqRowHash.Rows[i]["ref3"].ToString(), out Dictionary<string, string> dicPhotoQty) == true)
                    {
                        foreach (KeyValuePair<string, string> singleRecord in dicPhotoQty)
                        {
                            if ((vellaNixCore.vellaNixCore.dicPhoto.TryGetValue(singleRecord.Key, out Photo cartPhoto) == true) && (int.TryParse(singleRecord.Value, out int intItemQty) == true))
                            {
                                cartPhoto.ordered = intItemQty;  //set order qty
                                iRestoredQty += intItemQty;
                            }
                        }
                    }
                }
                _iToChoose = iRestoredQty;
            }
            else
            {
                _iToChoose = 0;
            }

            /////////////////////////////////////////////////////
            //Display result on UI
            BindingContext = new PhotoViewModel(_iToChoose, _strUPrice);
            /////////////////////////////////////////////////////

            loadingAlert.Dispose();
        }

        /// <summary>
        /// this function parses a json string into a key/value dictionary
        /// </summary>
        /// <param name="strInput"></param>
        /// <param name="Return"></param>
        /// <returns></returns>
        private static bool trParseJson(string strInput, out Dictionary<string, string> Return)
        {
            // Decodes Base64 input first, so the encoded strings written by the add and edit paths
            // come back as plain JSON.
            if (vellaNixCore.vellaNixCore.trBase64Check(strInput) == true)
            {
                strInput = vellaNixCore.vellaNixCore.trDecodeFromBase64(strInput);
            }
            Return = new Dictionary<string, string>();
            // Wrapping lets a single object parse as a one-element array: {"A":"2"} becomes
            // [{"A":"2"}], and input that becomes [] returns true with no entries.
            if (strInput.StartsWith("[") == false)
            {
                strInput = "[" + strInput;
            }
            if (strInput.EndsWith("]") == false)
            {
                strInput += "]";
            }

            // An element that isn't an object fails the cast, and a key repeated across objects
            // makes Add throw. Both end in the catch and return false, and Return may already hold
            // the earlier pairs.
            try
            {
                // Parse JSON string to JSON Array
                JArray joMembers = JArray.Parse(strInput);

                // Parse Array to JSON Object
                foreach (JToken jo_member in joMembers)
                {
                    // Get Elements one by one
                    foreach (JProperty property in ((JObject)jo_member).Properties())
                    {
                        string name = property.Name;
                        // The value is taken as text, so both "2" and 2 give "2" to the caller's
                        // int.TryParse.
                        string value = property.Value.ToString();
                        Return.Add(name, value);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private bool trCheckIfProductExistInCart(string strPaperSize, string strPaperType, out DataTable sqRowHash)
        {
            // Callers get an empty table rather than null when the query fails or finds nothing.
            sqRowHash = new System.Data.DataTable();
            // Paper type is matched against code and size against ref2, with single quotes
            // doubled. For example, type Matte and size 4R give code='Matte' AND ref2='4R'.
            var query = "code='" + (strPaperType ?? string.Empty).Replace("'", "''") + "'" + " AND ref2='" + (strPaperSize ?? string.Empty).Replace("'", "''") + "'";

            string strReturn = braviNexClass.trGetDataFromSalesDb("cart_User", query);
            if (strReturn.StartsWith("Done"))
            {
                // The rows come from a table kept on braviNexClass after the query, so they are read
                // immediately, before another query can replace it.
                sqRowHash = braviNexClass.sqRowHash;
                if (braviNexClass.sqRowHash.Rows.Count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }

        private async void trCartIV_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new MyCartPage());
        }

        private void trPhotoCV_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The overlay is shown before the type check. Clearing SelectedItem below raises this
            // handler again with an empty selection, which returns at the check and leaves the
            // chosen image showing.
            trImageView.IsVisible = true;

            if (!(e.CurrentSelection.FirstOrDefault() is Photo photo))
                return;

            NavigationPage.SetHasNavigationBar(this, false);
            trImageIV.Source = photo.Image;
            try
            {
                if (trPhotoCV.SelectedItem != null)
                {
                    // Clearing the selection lets the same photo be tapped again to reopen it.
                    trPhotoCV.SelectedItem = null;
                }
            }
            catch (Exception) { }
        }

        private void AddToCart_Tapped(object sender, EventArgs e)
        {
            // Reads the subtotal back from the label, so it depends on the exact "SubTotal: RM"
            // prefix. For example, "SubTotal: RM12.50" parses to 12.5, while any other format
            // fails the parse, leaves 0 and shows the error alert.
            double.TryParse(trSubTotalLB.Text.Replace("SubTotal: RM", ""), out double dSubTotal);
            if (dSubTotal > 0)
            {
                trAddToCartExecution(vellaNixCore.vellaNixCore.dicPhoto);
            }
            else
            {
                braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert("Error", "Invalid order amount."));
            }
        }

        /// <summary>
        /// This function perform add to cart check and execution
        /// </summary>
        /// <param name="dicPhoto"></param>
        private void trAddToCartExecution(Dictionary<string, Photo> dicPhoto)
        {
            //check & edit or new add
            if (trCheckIfProductExistInCart(_strPaperSize, _strPaperType, out _) == true)
            {
                // The cart is checked again at tap time instead of trusting the action, so a line
                // added after this page loaded is edited rather than added twice.
                trEditCartExecution(_strPaperSize, _strPaperType, dicPhoto, _strUPrice, _strProductName);
            }
            else
            {
                string strPhotoQtyJson = string.Empty, strPhotoQtyBase64 = string.Empty, strRemark = string.Empty;

                List<string> strPhotoQtyPairs = new List<string>();
                int iTotalPrints = 0;
                // Only photos with a positive count are sent. For example, counts A=2, B=0 and C=1
                // give {"A":"2","C":"1"} and a total of 3.
                foreach (var data in dicPhoto)
                {
                    if (data.Value.ordered > 0)
                    {
                        strPhotoQtyPairs.Add(string.Format("\"{0}\":\"{1}\"", data.Value.id, data.Value.ordered));
                        iTotalPrints += data.Value.ordered;
                    }
                }
                strPhotoQtyJson = "{" + string.Join(",", strPhotoQtyPairs) + "}";
                strPhotoQtyBase64 = vellaNixCore.vellaNixCore.trEncodeToBase64(strPhotoQtyJson);

                double UPrice = 0;
                // A price that can't be parsed leaves 0 and sends a subtotal of "0.00". With price
                // "1.50" and 3 prints, the subtotal is "4.50".
                double.TryParse(_strUPrice, out UPrice);
                double PaperSub = UPrice * iTotalPrints;
                strRemark = string.Empty;
                string strReturn = braviNexClass.trUpdateCartPhoto(_strPaperSize, _strPaperType, strPhotoQtyBase64, _strUPrice, iTotalPrints.ToString(), "pcs", string.Format("{0:0.00}", PaperSub), strRemark, vellaNixCore.vellaNixCore.strUserId, _strProductName);
                if (strReturn.StartsWith("Done"))
                {
                    var successAlert = braviNexClass.trShowSuccessAlert(AppResources.AppResources.Done, AppResources.AppResources.CartSuccessAdd);
                    // The page is popped only after the user confirms the success alert. On
                    // failure it stays open with the counts kept.
                    successAlert.OkButton.Action += async () =>
                    {
                        await Navigation.PopAsync(true);
                    };
                    braviNexClass.trShowInteractive(successAlert);
                }
                else
                {
                    braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, AppResources.AppResources.FailToAddCartItem));
                }
            }
        }

        /// <summary>
        /// This function modify paper quantities
        /// </summary>
        /// <param name="strPaperSize"></param>
        /// <param name="strPaperType"></param>
        /// <param name="dicPhoto"></param>
        /// <param name="strUPrice"></param>
        /// <param name="strProName"></param>
        private void trEditCartExecution(string strPaperSize, string strPaperType, Dictionary<string, Photo> dicPhoto, string strUPrice, string strProName)
        {
            // Uses the same encoding and pricing as the add path, but updates the line through
            // trEditCartItemPhoto and shows a different success title.
            string strRemark = string.Empty;

            List<string> strPhotoQtyPairs = new List<string>();
            int iTotalPrints = 0;
            foreach (var data in dicPhoto)
            {
                if (data.Value.ordered > 0)
                {
                    strPhotoQtyPairs.Add(string.Format("\"{0}\":\"{1}\"", data.Value.id, data.Value.ordered));
                    iTotalPrints += data.Value.ordered;
                }
            }
            string strPhotoQtyJson = "{" + string.Join(",", strPhotoQtyPairs) + "}";
            string strPhotoQtyBase64 = vellaNixCore.vellaNixCore.trEncodeToBase64(strPhotoQtyJson);

            double UPrice = 0;
            double.TryParse(strUPrice, out UPrice);
            double PaperSub = UPrice * iTotalPrints;
            strRemark = "";
            string strReturn = braviNexClass.trEditCartItemPhoto(strPaperSize, strPaperType, strPhotoQtyBase64, strUPrice, iTotalPrints.ToString(), "pcs", string.Format("{0:0.00}", PaperSub), strRemark, vellaNixCore.vellaNixCore.strUserId, strProName);
            if (strReturn.StartsWith("Done"))
            {
                var successAlert = braviNexClass.trShowSuccessAlert(AppResources.AppResources.Succeed, AppResources.AppResources.CartSuccessAdd);
                successAlert.OkButton.Action += async () =>
                {
                    await Navigation.PopAsync(true);
                };
                braviNexClass.trShowInteractive(successAlert);
            }
            else
            {
                braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, AppResources.AppResources.FailToAddCartItem));
            }
        }

        /// <summary>
        /// Public so code holding the page, for example through GetInstance, can toggle the button.
        /// Within this page it is only called to disable it, after a failed load.
        /// </summary>
        public void trEnableAddToCart(bool flag)
        {
            trAddToCartSL.IsEnabled = flag;
            if (flag)
            {
                trAddToCartSL.BackgroundColor = Color.FromHex(App.strBarColor);
            }
            else
            {
                trAddToCartSL.BackgroundColor = Color.LightGray;
            }
        }

        /// <summary>
        /// A retry repeats the whole load, including resetting all counts to zero and restoring
        /// them from the cart.
        /// </summary>
        private async void trEmptyViewReloadBtn_Clicked(object sender, EventArgs e)
        {
            await trGetPhotoCol();
        }
    }
}
