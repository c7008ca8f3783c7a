/*
 * Collects a delivery address for an order, checks it, turns it into a JSON string and stores that
 * string base64-encoded in a cart row under the code "orderInfo". On construction the page styles
 * itself and loads the user's profile from the server through static fields on vellaNixCore, and
 * those same fields later supply the values copied into the entry boxes. Choosing an option in
 * trAddressP decides which sections are visible and whether the boxes are filled or cleared. The
 * confirm button then runs trCheckDeliveryInfo, trPrepareDeliveryInfo and AddNewDeliveryInfoToCart
 * in that order before pushing PaymentConfirmationPage.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Newtonsoft.Json;

using Xamarin.Forms;

using Plugin.Toast;
using System.Threading.Tasks;

namespace mivanor.Pages
{
    public partial class DeliveryAddressPage : ContentPage
    {
        /// <summary>
        /// Public and static, so the value outlives this page instance; it is empty until the first
        /// successful confirm and is overwritten on each one after that.
        /// </summary>
        public static string strDeliveryInfo { get; set; } = string.Empty;

        /// <summary>
        /// Holds the rows from the last lookup in trCheckIfProductExistInCart; trEditCartExecution
        /// reads its first row, so that lookup must have found a row first.
        /// </summary>
        private DataTable sqRowHash = new DataTable();

        public DeliveryAddressPage()
        {
            // Must run before trInitView, which sets properties on the named XAML controls.
            InitializeComponent();

            // trInitView is async void, so the constructor returns before the profile request
            // finishes and the boxes fill in later.
            trInitView();
        }

        private void ToolbarItem_Clicked(object sender, System.EventArgs e)
        {
            // Opens the main page modally inside a new NavigationPage that uses the app's bar
            // colours.
            Navigation.PushModalAsync(new NavigationPage(new Nav.MainPage())
            {
                BarBackgroundColor = Color.FromHex(App.strBarColor),
                BarTextColor = Color.White
            });
        }

        private async void trInitView()
        {
            Title = "Delivery Information";

            // iOS gets the light bar colour behind the form, while every other platform gets
            // white.
            if (Device.RuntimePlatform == Device.iOS)
            {
                trDeliveryF.BackgroundColor = Color.FromHex(App.strBarColorLight);
            }
            else
            {
                trDeliveryF.BackgroundColor = Color.White;
            }

            trConfirmBtn.BackgroundColor = Color.FromHex(App.strBarColor);

            await trGetProfileInfo();
        }

        /// <summary>
        /// 1. Get profile's info
        /// </summary>
        /// <returns></returns>
        private async Task<string> trGetProfileInfo()
        {
            // The request is set up through static fields rather than arguments, so the default
            // profile is loaded first and these assignments must come before trSendToG1Server
            // reads them.
            vellaNixCore.vellaNixCore.trLoadDefaultG1Profile();

            string strReturn = string.Empty;

            vellaNixCore.vellaNixCore.strAction = "mercGetAgentProfile";
            vellaNixCore.vellaNixCore.strCCode = "G0001";
            vellaNixCore.vellaNixCore.strMercId = "M100005";
            vellaNixCore.vellaNixCore.strMethod = "uidpass";
            vellaNixCore.vellaNixCore.strRemark = "";

            // A loading alert stays up while the request runs and is disposed once the await
            // returns, whatever the reply.
            var alertConfig = braviNexClass.trShowLoadingAlert(AppResources.AppResources.LoadingUserProfile, "");
            var alert = braviNexClass.trShowInteractive(alertConfig);

            // The send runs through Task.Run; strReturn is captured by the lambda and read after
            // the await, which resumes on the calling context so the controls can be updated.
            await Task.Run(async () =>
            {
                strReturn = await vellaNixCore.vellaNixCore.trSendToG1Server(15);
            });

            alert.Dispose();

            // A reply that starts with "Done" means the profile fields on vellaNixCore now hold
            // the loaded values; any other reply is shown as the error text.
            if (strReturn.StartsWith("Done"))
            {
                // With the empty catch, an exception part way through leaves the remaining boxes
                // as they were.
                try
                {
                    trFullNameET.Text = vellaNixCore.vellaNixCore.strNameFirst + " " + vellaNixCore.vellaNixCore.strNameLast;
                    trAdd1ET.Text = vellaNixCore.vellaNixCore.strAddLine1;
                    trAdd2ET.Text = vellaNixCore.vellaNixCore.strAddLine2;
                    trPostcodeET.Text = vellaNixCore.vellaNixCore.strPostCode;
                    trCityET.Text = vellaNixCore.vellaNixCore.strCity;
                    trStateET.Text = vellaNixCore.vellaNixCore.strState;
                    trCountryET.Text = vellaNixCore.vellaNixCore.strCountry;
                }
                catch { }
            }
            else
            {
                alertConfig = braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, strReturn);
                braviNexClass.trShowInteractive(alertConfig);
            }

            // The raw reply is returned, and trInitView only awaits it.
            return strReturn;
        }

        private void trAddressP_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The option is picked by how the item text begins: "Send", "Profile" or "New"; any
            // other text changes nothing.
            string strSelected = trAddressP.SelectedItem.ToString();

            if (strSelected.StartsWith("Send"))
            {
                // The address section trAddressSL is hidden for this option, but the address boxes
                // are still filled from the profile.
                trFillUpDInfo();

                trDeliveryF.IsVisible = true;
                trAddressSL.IsVisible = false;
                trRemarkSL.IsVisible = true;

                // First and last names are joined with a space, the "First Last" form set in
                // trGetProfileInfo; e.g. "Ann" and "Lee" become "Ann Lee".
                string strFullName = vellaNixCore.vellaNixCore.strNameFirst + " " + vellaNixCore.vellaNixCore.strNameLast;
                // With both names empty, " " trims to "", which the check below treats as missing.
                strFullName = strFullName.Trim();

                string strPhone = vellaNixCore.vellaNixCore.strHp1;
                string strEmail = vellaNixCore.vellaNixCore.strEmail;

                trEmailET.Text = strEmail;
                trPhoneET.Text = strPhone;
                trFullNameET.Text = strFullName;

                // If the name, phone or email is missing, the section holding those boxes is shown
                // with a toast so the user can type them. Each missing value is replaced with
                // empty text so that trCheckDeliveryInfo can call Replace on it.
                if (string.IsNullOrEmpty(strFullName) || string.IsNullOrEmpty(strPhone) || string.IsNullOrEmpty(strEmail))
                {
                    trDAddressSL.IsVisible = true;
                    CrossToastPopUp.Current.ShowToastMessage("Incomplete of information.");
                    if (string.IsNullOrEmpty(strFullName)) trFullNameET.Text = "";
                    if (string.IsNullOrEmpty(strPhone)) trPhoneET.Text = "";
                    if (string.IsNullOrEmpty(strEmail)) trEmailET.Text = "";
                }
                else
                {
                    trDAddressSL.IsVisible = false;
                }
            }
            else if (strSelected.StartsWith("Profile"))
            {
                // Profile shows every section and fills the boxes from the profile, while New
                // below shows every section and clears them.
                trDeliveryF.IsVisible = true;
                trAddressSL.IsVisible = true;
                trDAddressSL.IsVisible = true;
                trRemarkSL.IsVisible = true;

                trFillUpDInfo();
            } 
            else if (strSelected.StartsWith("New"))
            {
                trDeliveryF.IsVisible = true;
                trAddressSL.IsVisible = true;
                trDAddressSL.IsVisible = true;
                trRemarkSL.IsVisible = true;

                trClearDInfo();
            }
        }

        /// <summary>
        /// Copies address, email and phone from the profile fields; the name box is set by the
        /// callers instead.
        /// </summary>
        private void trFillUpDInfo()
        {
            trAdd1ET.Text = vellaNixCore.vellaNixCore.strAddLine1;
            trAdd2ET.Text = vellaNixCore.vellaNixCore.strAddLine2;
            trPostcodeET.Text = vellaNixCore.vellaNixCore.strPostCode;
            trCityET.Text = vellaNixCore.vellaNixCore.strCity;
            trStateET.Text = vellaNixCore.vellaNixCore.strState;
            trCountryET.Text = vellaNixCore.vellaNixCore.strCountry;
            trEmailET.Text = vellaNixCore.vellaNixCore.strEmail;
            trPhoneET.Text = vellaNixCore.vellaNixCore.strHp1;
        }

        /// <summary>
        /// Clears the same boxes that trFillUpDInfo sets, leaving the name and remark untouched.
        /// </summary>
        private void trClearDInfo()
        {
            trAdd1ET.Text = "";
            trAdd2ET.Text = "";
            trPostcodeET.Text = "";
            trCityET.Text = "";
            trStateET.Text = "";
            trCountryET.Text = "";
            trEmailET.Text = "";
            trPhoneET.Text = "";
        }

        private async void trConfirmBtn_Clicked(object sender, EventArgs e)
        {
            // With no option chosen, only an error is shown and nothing is stored.
            if (trAddressP.SelectedItem == null)
            {
                // invalid
                braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert("Error", "Please select a delivery option."));
            }
            else
            {
                string strSelected = trAddressP.SelectedItem.ToString();

                // Each branch maps the picker text to an option key ("school", "profile" or "new")
                // that is passed to both validation and JSON building. The cart is written and the
                // confirmation page opened only if validation passes. The final else handles "New"
                // and any other text.
                if (strSelected.StartsWith("Send"))
                {
                    if (trCheckDeliveryInfo("school", out string strErrMsg))
                    {
                        // AddNewDeliveryInfoToCart reads strDeliveryInfo, so it must be built here
                        // first.
                        trPrepareDeliveryInfo("school");

                        AddNewDeliveryInfoToCart();
                        await Navigation.PushAsync(new PaymentConfirmationPage("new"));
                    }
                    else
                    {
                        // invalid
                        braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert("Error", strErrMsg));
                    }
                }
                else if (strSelected.StartsWith("Profile"))
                {
                    if (trCheckDeliveryInfo("profile", out string strErrMsg))
                    {
                        trPrepareDeliveryInfo("profile");

                        AddNewDeliveryInfoToCart();
                        await Navigation.PushAsync(new PaymentConfirmationPage("new"));
                    }
                    else
                    {
                        // invalid
                        braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert("Error", strErrMsg));
                    }
                }
                else // new
                {
                    if (trCheckDeliveryInfo("new", out string strErrMsg))
                    {
                        trPrepareDeliveryInfo("new");

                        AddNewDeliveryInfoToCart();
                        await Navigation.PushAsync(new PaymentConfirmationPage("new"));
                    }
                    else
                    {
                        // invalid
                        braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert("Error", strErrMsg));
                    }
                }
            }
        }

        /// <summary>
        /// Fields are checked in a fixed order and the method returns at the first failure with its
        /// message. Spaces are stripped from name, phone and email before the empty test, so "   "
        /// counts as empty.
        /// </summary>
        private bool trCheckDeliveryInfo(string strOpt, out string strErrMsg)
        {
            strErrMsg = string.Empty;

            // recipient
            string strRecipient = trFullNameET.Text.Replace(" ", "");
            string strPhone = trPhoneET.Text.Replace(" ", "");
            string strEmail = trEmailET.Text.Replace(" ", "");

            if (string.IsNullOrEmpty(strRecipient))
            {
                strErrMsg = "Invalid recipient's name.";
                return false;
            }
            else if (string.IsNullOrEmpty(strPhone))
            {
                strErrMsg = "Invalid phone number.";
                return false;
            }
            else if (string.IsNullOrEmpty(strEmail))
            {
                strErrMsg = "Invalid email address.";
                return false;
            }
            else
            {
                // Address boxes are checked only when the option is not "school", and only for
                // zero length, so a lone space passes; addLine2 is never checked. For example,
                // option "new" with an empty postcode returns "Invalid postcode.".
                if (strOpt != "school")
                {
                    if (trAdd1ET.Text.Length <= 0)
                    {
                        strErrMsg = "Invalid address.";
                        return false;
                    }
                    else if (trPostcodeET.Text.Length <= 0)
                    {
                        strErrMsg = "Invalid postcode.";
                        return false;
                    }
                    else if (trCityET.Text.Length <= 0)
                    {
                        strErrMsg = "Invalid city.";
                        return false;
                    }
                    else if (trStateET.Text.Length <= 0)
                    {
                        strErrMsg = "Invalid state.";
                        return false;
                    }
                    else if (trCountryET.Text.Length <= 0)
                    {
                        strErrMsg = "Invalid country.";
                        return false;
                    }
                }
            }

            return true;
        }

        private void trPrepareDeliveryInfo(string strOpt)
        {
            // The JSON is built by hand from "key":value fragments that are joined with commas at
            // the end.
            List<string> strTempList = new List<string>();

            // option and remark
            strTempList.Add("\"opt\":\"" + strOpt + "\"");
            // JsonConvert.ToString adds the quotes and escapes the text, so Ann "A" becomes "Ann
            // \"A\"". strOpt goes in unescaped, and only the three fixed keys reach this method.
            strTempList.Add("\"remark\":" + JsonConvert.ToString(trRemarkET.Text));

            if (strOpt == "school")
            {
                strTempList.Add("\"recipient\":" + JsonConvert.ToString(trFullNameET.Text));
                // School delivery carries a fixed "school" address line and empty strings for the
                // other three lines.
                strTempList.Add("\"addLine1\":\"school\"");
                strTempList.Add("\"addLine2\":\"\"");
                strTempList.Add("\"addLine3\":\"\"");
                strTempList.Add("\"addLine4\":\"\"");
                strTempList.Add("\"email\":" + JsonConvert.ToString(trEmailET.Text));
                strTempList.Add("\"phone\":" + JsonConvert.ToString(trPhoneET.Text));
            }

            if (strOpt == "new" || strOpt == "profile")
            {
                strTempList.Add("\"recipient\":" + JsonConvert.ToString(trFullNameET.Text));
                strTempList.Add("\"addLine1\":" + JsonConvert.ToString(trAdd1ET.Text));
                strTempList.Add("\"addLine2\":" + JsonConvert.ToString(trAdd2ET.Text));
                // Postcode and city share addLine3, joined by " , ", so "10000" and "Springfield"
                // become "10000 , Springfield"; state and country are joined the same way in
                // addLine4.
                strTempList.Add("\"addLine3\":" + JsonConvert.ToString(trPostcodeET.Text + " , " + trCityET.Text));
                strTempList.Add("\"addLine4\":" + JsonConvert.ToString(trStateET.Text + " , " + trCountryET.Text));
                strTempList.Add("\"email\":" + JsonConvert.ToString(trEmailET.Text));
                strTempList.Add("\"phone\":" + JsonConvert.ToString(trPhoneET.Text));
            }

            // The result is a JSON object; each typed value goes in as an escaped JSON string.
            strDeliveryInfo = "{" + string.Join(",", strTempList) + "}";
        }

        private void AddNewDeliveryInfoToCart()
        {
            // The order id from trGetOrderId("") is passed as the product name, and the delivery
            // JSON, base64-encoded, is passed as ref3.
            string strOrderId = vellaNixCore.vellaNixCore.trGetOrderId("");
            string strRef3 = vellaNixCore.vellaNixCore.trEncodeToBase64(strDeliveryInfo);

            // The row uses the code "orderInfo" with zero price, quantity and subtotal, so it
            // carries information rather than goods.
            trAddToCartExecution(strOrderId, "orderInfo", "0.00", "0", "0.00", "nil", "", strRef3);
        }

        /// <summary>
        /// Model method to add product to cart.
        /// </summary>
        /// <param name="strProduct">Name of product.</param>
        /// <param name="strCode">String code for product.</param>
        /// <param name="strUPrice">String unit price.</param>
        /// <param name="strQty">String qty.</param>
        /// <param name="strSubTotal">String sub-total.</param>
        /// <param name="strUom">string UOM.</param>
        /// <param name="strRemark">String remark.</param>
        /// <param name="strRef3">String reference 3.</param>
        private void trAddToCartExecution(string strProduct, string strCode, string strUPrice, string strQty, string strSubTotal, string strUom, string strRemark, string strRef3)
        {
            // If a row with this code already exists, only its ref3 is replaced, so repeated
            // confirms update that row instead of adding a new one. Otherwise a new row is
            // inserted with the user id from vellaNixCore.
            if (trCheckIfProductExistInCart(strCode))
            {
                // update existing cart
                trEditCartItemDAddress(strCode, strRef3, strProduct);
            }
            else
            {
                // add new cart
                braviNexClass.trUpdateCartPhoto(strProduct, strCode, strRef3, "0.00", "0", "nil", "0.00", "", vellaNixCore.vellaNixCore.strUserId, strProduct);
            }
        }

        /// <summary>
        /// Check if product is existing in cart.
        /// </summary>
        /// <param name="strCode"></param>
        /// <returns></returns>
        private bool trCheckIfProductExistInCart(string strCode)
        {
            // Single quotes are doubled so a quote stays inside the SQL string literal; for
            // example, O'Neil becomes 'O''Neil'.
            string strWhere = "code='" + (strCode ?? string.Empty).Replace("'", "''") + "'";

            string strResult = braviNexClass.trGetDataFromSalesDb("cart_User", strWhere);
            if (strResult.StartsWith("Done"))
            {
                // Copies the shared result table into this page's field for later use by
                // trEditCartExecution.
                sqRowHash = braviNexClass.sqRowHash;

                if (braviNexClass.sqRowHash.Rows.Count > 0) return true;
                else return false;
            }
            else
            {
                // A failed lookup counts as not found, which leads the caller to insert a new row.
                return false;
            }
        }

        public static string trEditCartItemDAddress(string strCode, string strAddress, string strOrderId)
        {
            string strReturn = string.Empty;

            // local
            string strTableName = "cart_User";
            // Both values are quoted the same way as in trCheckIfProductExistInCart, and ref3 is
            // replaced on every cart_User row whose code matches.
            string strSave = "ref3='" + (strAddress ?? string.Empty).Replace("'", "''") + "'";
            string strWhere = "code='" + (strCode ?? string.Empty).Replace("'", "''") + "'";

            // Writes to the database file named by braviNexClass.strSqSalesFile; the reply is
            // reduced to a fixed Done or Error message.
            strReturn = g1API.g1SqLite.trNSqUpdateIntoTable(braviNexClass.strSqSalesFile, strTableName, strSave, strWhere);

            if (strReturn.StartsWith("Done"))
            {
                strReturn = "Done: Cart item edited.";
            }
            else
            {
                strReturn = "Error: Fail to edit cart item.";
            }

            return strReturn;
        }

        /// <summary>
        /// Model method to edit product to cart.
        /// </summary>
        /// <param name="strProduct">Name of product.</param>
        /// <param name="strCode">String code for product.</param>
        /// <param name="strUPrice">String unit price.</param>
        /// <param name="strQty">String qty.</param>
        /// <param name="strSubTotal">String sub-total.</param>
        /// <param name="strUom">string UOM.</param>
        /// <param name="strRemark">String remark.</param>
        private void trEditCartExecution(string strProduct, string strCode, string strUPrice, string strQty, string strSubTotal, string strUom, string strRemark)
        {
            // get value in grid
            string strQtyOri = sqRowHash.Rows[0]["unit"].ToString();

            // convert to double for calculation
            double inQtyOri = 0;
            double inQty = 0;
            double inUPrice = 0;
            double inSubTotal = 0;

            // qty used to add purchase.
            bool bResult1 = double.TryParse(strQtyOri, out inQtyOri);

            // qty that customer purchase entered by customer.
            bool bResult2 = double.TryParse(strQty, out inQty);

            bool bResult3 = double.TryParse(strUPrice, out inUPrice);

            // check if convert successful.
            if (bResult2 && bResult1 && bResult3)
            {
                // Adds the entered quantity to the one stored in the first row and recomputes the
                // subtotal. For example, stored 2, entered 3 and unit price 4.50 give 5 and 22.50,
                // saved as "5.00" and "RM 22.50". If any parse fails, no sum is made: inQty keeps
                // the entered value or 0, and the subtotal stays 0.
                inQty = inQty + inQtyOri;
                inSubTotal = inQty * inUPrice;
            }

            // use to edit in cart database
            strQty = string.Format("{0:0.00}", inQty);
            strSubTotal = "RM " + string.Format("{0:0.00}", inSubTotal);

            braviNexClass.trEditCartItem(strProduct, strCode, strUPrice, strQty, strSubTotal, strUom, strRemark);

        }


        #region OnChange

        private void trFullNameET_Completed(object sender, EventArgs e)
        {

        }

        private void trRemarkET_Completed(object sender, EventArgs e)
        {

        }

        private void trEmailET_Completed(object sender, EventArgs e)
        {

        }

        private void trPhoneET_Completed(object sender, EventArgs e)
        {

        }

        private void trAdd1ET_Completed(object sender, EventArgs e)
        {

        }

        private void trAdd2ET_Completed(object sender, EventArgs e)
        {

        }

        private void trPostcodeET_Completed(object sender, EventArgs e)
        {

        }

        private void trCityET_Completed(object sender, EventArgs e)
        {

        }

        private void trStateET_Completed(object sender, EventArgs e)
        {

        }

        private void trCountryET_Completed(object sender, EventArgs e)
        {

        }

        #endregion OnChange

    }
}
