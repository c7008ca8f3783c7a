/*
 * Displays one cart item for editing and saves the changed quantity back to the cart. The
 * constructor takes "code|qty", loads the product through braviNexClass, fills the labels and sets
 * the quantity entry. Typing in the entry and tapping minus or plus both lead to trUpdateSubTotal,
 * which writes the "RM" subtotal label from the price label and the quantity. The labels are the
 * page's only state, so the price label must be filled before any subtotal can appear. On confirm,
 * the quantity is checked, the subtotal text is recomputed and compared, and then braviNexClass
 * stores the edit and an alert closes the modal.
 */
using System;
using System.Data;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using mivanor.AppResources;
using mivanor.Pages.Nav;
using InteractiveAlert;

namespace mivanor.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyCartEditPage : ContentPage
    {
        /// <summary>
        /// Holds the product rows copied from braviNexClass.sqRowHash; only the last row's values end
        /// up on screen.
        /// </summary>
        DataTable sqRowHash = new DataTable();
        public MyCartEditPage(string strProEditInfo)
        {
            InitializeComponent();

            // When CartModule is 0, both the pricing block and the confirm button are hidden, so
            // the page only shows the item and cannot save an edit.
            if (sInfo.CartModule == 0)
            {
                trProductPricingST.IsVisible = false;
                trConfirmEditSL.IsVisible = false;
            }
            else
            {
                trProductPricingST.IsVisible = true;
                trConfirmEditSL.IsVisible = true;
            }

            TapGestureRecognizer gestureMinus = new TapGestureRecognizer();
            TapGestureRecognizer gesturePlus = new TapGestureRecognizer();
            TapGestureRecognizer gestureConfirm = new TapGestureRecognizer();

            gestureConfirm.Tapped += ConfirmEdit_Tapped;
            trConfirmEditSL.GestureRecognizers.Add(gestureConfirm);

            // The tap handlers ignore sender and args, so lambdas adapt the Tapped signature to
            // the parameterless click methods.
            gestureMinus.Tapped += (s, e) => {
                trMinusIV_OnClick();
            };

            gesturePlus.Tapped += (s, e) => {
                trPlusIV_OnClick();
            };

            trMinusIV.GestureRecognizers.Add(gestureMinus);
            trPlusIV.GestureRecognizers.Add(gesturePlus);
            // This is subscribed before the quantity is first set at the end of
            // trGetProductDetailInfo, so that initial assignment also runs OnEntryTextChanged.
            trTotalQtyLB.TextChanged += OnEntryTextChanged;
            // The input must contain a '|' or indexing [1] throws; for example "A100|2.00" gives
            // code A100 and quantity 2.00.
            string[] strProEdit = strProEditInfo.Split('|');
            string strCode = strProEdit[0];
            string strQty = strProEdit[1];

            trGetProductDetailInfo(strCode, strQty);
        }
        void TrHomeIV_Clicked(object sender, EventArgs e)
        {
            Navigation.PushModalAsync(new NavigationPage(new MainPage()) { BarBackgroundColor = Color.FromHex(App.strBarColor), BarTextColor = Color.White });
        }
        void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            // An empty entry, or any text containing '-', gives a zero subtotal (shown as "RM
            // 0.00" when the price parses) instead of a negative or stale one.
            if (trTotalQtyLB.Text == "")
            {
                trUpdateSubTotal("0");
                return;
            }

            if (trTotalQtyLB.Text.Contains("-"))
            {
                trUpdateSubTotal("0");
                return;
            }

            if (trTotalQtyLB.Text.Contains("."))
            {
                // Only the part after the first dot is trimmed to two digits, so "3.456" becomes
                // "3.45". Setting Text here raises this handler again with the trimmed value.
                string[] strQty = trTotalQtyLB.Text.Split('.');
                if (strQty[1].Length > 2)
                {
                    trTotalQtyLB.Text = strQty[0] + "." + strQty[1].Substring(0, 2);
                }
            }
            trUpdateSubTotal(trTotalQtyLB.Text);
        }
        /// <summary>
        /// Steps down by one only while the result stays above 0, so 1.00 or 0.5 stays and warns;
        /// unparsable text resets to "1.00".
        /// </summary>
        async void trMinusIV_OnClick()
        {
            string strTotalQty = trTotalQtyLB.Text;

            double douTotalQty = 0;
            if (double.TryParse(strTotalQty, out douTotalQty))
            {
                // Only values above 1 step down, so 2.5 becomes 1.50. Values of 1.00 or below are
                // reformatted, left in place and trigger a warning.
                if (douTotalQty > 1)
                {
                    douTotalQty -= 1;
                    trTotalQtyLB.Text = string.Format("{0:0.00}", douTotalQty);
                }
                else
                {
                    trTotalQtyLB.Text = string.Format("{0:0.00}", douTotalQty);
                    braviNexClass.trShowInteractive(braviNexClass.trShowWarningAlert(AppResources.AppResources.Attention, AppResources.AppResources.QtyGreaterThan));
                }
            }
            else
            {
                // Text that cannot be parsed is reset to a known-good quantity before the warning
                // is shown.
                trTotalQtyLB.Text = "1.00";
                braviNexClass.trShowInteractive(braviNexClass.trShowWarningAlert(AppResources.AppResources.Attention, AppResources.AppResources.InvalidQty));
            }

            trUpdateSubTotal(trTotalQtyLB.Text);
        }
        async void trPlusIV_OnClick()
        {
            string strTotalQty = trTotalQtyLB.Text;

            double douTotalQty = 0;
            if (double.TryParse(strTotalQty, out douTotalQty))
            {
                // The cap is checked before adding, so 999998.5 can still become 999999.50, while
                // 999999 stays and raises a warning.
                if (douTotalQty < 999999)
                {
                    douTotalQty += 1;
                    trTotalQtyLB.Text = string.Format("{0:0.00}", douTotalQty);
                }
                else
                {
                    trTotalQtyLB.Text = string.Format("{0:0.00}", douTotalQty);
                    braviNexClass.trShowInteractive(braviNexClass.trShowWarningAlert(AppResources.AppResources.Attention, AppResources.AppResources.QtyNotGreaterThan));
                }
            }
            else
            {
                trTotalQtyLB.Text = "1.00";
                braviNexClass.trShowInteractive(braviNexClass.trShowWarningAlert(AppResources.AppResources.Attention, AppResources.AppResources.InvalidQty));
            }

            trUpdateSubTotal(trTotalQtyLB.Text);
        }
        void trGetProductDetailInfo(string strCode, string strQty)
        {
            var strImage = braviNexClass.strImageNotFound;
            string strProductName = string.Empty;
            string strPrice = string.Empty;
            string strUom = string.Empty;
            string strProductDes = string.Empty;
            // Single quotes in the code are doubled so the value stays inside the quoted filter. A
            // result containing "Done" means braviNexClass.sqRowHash now holds the matching rows.
            if (braviNexClass.trGetProductInfo("code='" + strCode.Replace("'", "''") + "'").Contains("Done"))
            {
                if (braviNexClass.sqRowHash.Rows.Count > 0)
                {
                    // Only the reference is assigned, so this field and braviNexClass.sqRowHash
                    // point to the same DataTable.
                    sqRowHash = braviNexClass.sqRowHash;
                    for (int i = 0; i < sqRowHash.Rows.Count; i++)
                    {
                        strImage = sqRowHash.Rows[i]["photo"].ToString();
                        trProductCodeLB.Text = strCode;
                        strProductName = sqRowHash.Rows[i]["name"].ToString();
                        strPrice = sqRowHash.Rows[i]["price"].ToString();
                        strUom = sqRowHash.Rows[i]["uom"].ToString();
                        strProductDes = sqRowHash.Rows[i]["description"].ToString();
                    }
                    // A blank photo falls back to the shared not-found image string. Both strings
                    // are base64-decoded next, and invalid base64 throws.
                    if (string.IsNullOrEmpty(strImage))
                    {
                        strImage = braviNexClass.strImageNotFound;
                    }
                    byte[] imageBytes = Convert.FromBase64String(strImage);
                    // The factory builds a new MemoryStream over the captured bytes each time the
                    // image source is read.
                    trProductIV.Source = ImageSource.FromStream(() => new MemoryStream(imageBytes));
                    trProductNameLB.Text = strProductName;
                    trProductPriceLB.Text = strPrice;
                    trProductDesLB.Text = strProductDes;
                    trProductCodeLB.Text = strCode;

                    if (!string.IsNullOrEmpty(strUom))
                    {
                        trProductUomLB.Text = strUom;
                        trUomLB.Text = "( " + strUom + " )";
                    }
                    else
                    {
                        // With no unit of measure, the slash separator is hidden, so the price
                        // does not show a dangling "/".
                        trProductSlashLB.IsVisible = false;
                    }

                    trTotalQtyLB.Text = strQty;
                    // Setting an identical Text raises no TextChanged, so this call makes sure the
                    // subtotal is filled anyway.
                    trUpdateSubTotal(trTotalQtyLB.Text);
                }
            }
        }
        /// <summary>
        /// Subtotal = price label × quantity. For example, 12.50 and "3" give "RM 37.50". If either
        /// value fails to parse, the label keeps its previous text.
        /// </summary>
        void trUpdateSubTotal(string strQty)
        {
            double pricePerUnit = 0;
            double qty = 0;
            double subTotal = 0;
            bool IsParsedQty = double.TryParse(strQty, out qty);
            bool IsParsedPrice = double.TryParse(trProductPriceLB.Text, out pricePerUnit);
            if (IsParsedQty && IsParsedPrice)
            {
                subTotal = pricePerUnit * qty;
                trTotalPriceLB.Text = "RM " + string.Format("{0:0.00}", subTotal);
            }
        }
        void ConfirmEdit_Tapped(object sender, EventArgs e)
        {
            string strProductName = trProductNameLB.Text;
            string strProductCode = trProductCodeLB.Text;
            string strProductUnitPrice = trProductPriceLB.Text;
            // Spaces are removed before parsing. A failed parse leaves 0, which the check below
            // treats as invalid.
            string strProductTotalQty = trTotalQtyLB.Text.Replace(" ", "");
            string strProductSubTotal = trTotalPriceLB.Text;
            string strProductUom = trProductUomLB.Text;
            string strRemark = string.Empty;

            double douProductTotalQty = 0;
            double.TryParse(strProductTotalQty, out douProductTotalQty);

            if (string.IsNullOrEmpty(strProductTotalQty) || douProductTotalQty <= 0)
            {
                braviNexClass.trShowInteractive(braviNexClass.trShowWarningAlert(AppResources.AppResources.InvalidQty, AppResources.AppResources.CheckQtyAmount));
            }
            else
            {
                // The save runs only when the subtotal label matches a fresh calculation, so a
                // stale or edited subtotal text is rejected with a reorder warning.
                if (trPriceRechecking(strProductTotalQty, strProductUnitPrice, strProductSubTotal))
                {
                    trEditCartExecution(strProductName, strProductCode, strProductUnitPrice, strProductTotalQty, strProductSubTotal, strProductUom, strRemark);
                }
                else
                {
                    braviNexClass.trShowInteractive(braviNexClass.trShowWarningAlert(AppResources.AppResources.InvalidQty, AppResources.AppResources.Reorder));
                }
            }
        }
        /// <summary>
        /// The subtotal is recomputed and compared as formatted text. For example, quantity "2" and
        /// price "12.50" must match "RM 25.00" exactly, and any parse failure returns false.
        /// </summary>
        bool trPriceRechecking(string strQty, string strUprice, string strSubTotal)
        {
            double pricePerUnit = 0;
            double qty = 0;
            double subTotal = 0;
            bool IsParsedQty = double.TryParse(strQty, out qty);
            bool IsParsedPrice = double.TryParse(strUprice, out pricePerUnit);
            if (IsParsedQty && IsParsedPrice)
            {
                subTotal = pricePerUnit * qty;
                if ("RM " + string.Format("{0:0.00}", subTotal) == strSubTotal)
                    return true;
                else
                    return false;
            }
            return false;
        }
        void trEditCartExecution(string strProduct, string strCode, string strUPrice, string strQty, string strSubTotal, string strUom, string strRemark)
        {
            // A result starting with "Done" counts as success. In both branches, the OK button
            // pops this modal page, so the user returns to the cart either way.
            if (braviNexClass.trEditCartItem(strProduct, strCode, strUPrice, strQty, strSubTotal, strUom, strRemark).StartsWith("Done"))
            {
                var successAlert = braviNexClass.trShowSuccessAlert(AppResources.AppResources.Succeed, AppResources.AppResources.SuccessCartEdit);
                successAlert.OkButton.Action += (() => {
                    Navigation.PopModalAsync();
                });
                braviNexClass.trShowInteractive(successAlert);
            }
            else
            {
                var errorAlert = braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, AppResources.AppResources.FailToEdit);
                errorAlert.OkButton.Action += (() => {
                    Navigation.PopModalAsync();
                });
                braviNexClass.trShowInteractive(errorAlert);
            }
        }
    }
}
