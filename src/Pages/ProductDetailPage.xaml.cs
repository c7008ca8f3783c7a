/*
 * Shows one product looked up by its code, lets the user set a quantity and adds that quantity to
 * a locally stored cart. The constructor first applies the cart-module setting, then wires the tap
 * handlers and the quantity TextChanged handler, and then loads the product into the labels. The
 * quantity label's text drives the subtotal label through trUpdateSubTotal. Adding to the cart
 * recomputes the subtotal from the label texts and compares it with the shown subtotal. It then
 * either inserts a new cart row or, if the code is already in the cart, adds to the stored
 * quantity. The sqRowHash field carries that existing cart row from the lookup to the edit step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using InteractiveAlert;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static mivanor.braviNexClass;

namespace mivanor.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductDetailPage : ContentPage
    {
        /// <summary>
        /// Holds the last result table taken from braviNexClass; trEditCartExecution reads row 0 of
        /// it, so it is only meaningful right after trCheckIfProductExistInCart has returned true.
        /// </summary>
        DataTable sqRowHash = new DataTable();

        public ProductDetailPage(string strCode)
        {
            InitializeComponent();

            // Runs before the product loads, so the pricing and add-to-cart controls are already
            // shown or hidden when the labels are filled.
            trCheckModule();

            var trMinusTap = new TapGestureRecognizer();
            trMinusTap.Tapped += Minus_Tapped;
            trMinusIV.GestureRecognizers.Add(trMinusTap);

            var trPlusTap = new TapGestureRecognizer();
            trPlusTap.Tapped += Plus_Tapped;
            trPlusIV.GestureRecognizers.Add(trPlusTap);

            var trAddToCartTap = new TapGestureRecognizer();
            trAddToCartTap.Tapped += AddToCart_Tapped;
            trAddToCartSL.GestureRecognizers.Add(trAddToCartTap);


            // Keeps the subtotal in step with every change to the quantity text, including the
            // text that the plus and minus buttons set.
            trTotalQtyLB.TextChanged += trTotalQtyLB_TextChanged;

            trGetProductDetailInfo(strCode);
        }

        /// <summary>
        /// A CartModule of 0 removes the cart toolbar item and hides pricing and the add-to-cart
        /// control; any other value shows them.
        /// </summary>
        void trCheckModule()
        {
            if (sInfo.CartModule == 0)
            {
                ToolbarItems.Remove(trCartTI);

                trProductPricingST.IsVisible = false;
                trAddToCartSL.IsVisible = false;
            }
            else
            {
                trProductPricingST.IsVisible = true;
                trAddToCartSL.IsVisible = true;
            }
        }

        void trGetProductDetailInfo(string strCode)
        {
            string strPhoto = braviNexClass.strImageNotFound;
            string strProductName = string.Empty;
            string strPrice = string.Empty;
            string strUom = string.Empty;
            string strDescription = string.Empty;

            // Single quotes in the code are doubled so it stays inside one quoted literal, e.g.
            // O'Neil becomes code='O''Neil'. Nothing is filled in unless the result contains
            // "Done" and at least one row came back.
            if (braviNexClass.trGetProductInfo("code='" + strCode?.Replace("'", "''") + "'").Contains("Done") && braviNexClass.sqRowHash.Rows.Count > 0)
            {
                // This keeps a reference to the shared result table, which the next query through
                // braviNexClass replaces.
                sqRowHash = braviNexClass.sqRowHash;

                // Each row overwrites the locals, so when several rows match, the last row's
                // values are shown.
                for (int i = 0; i < sqRowHash.Rows.Count; i++)
                {
                    strPhoto = sqRowHash.Rows[i]["photo"].ToString();
                    trProductCodeLB.Text = strCode;
                    strProductName = sqRowHash.Rows[i]["name"].ToString();
                    strPrice = sqRowHash.Rows[i]["price"].ToString();
                    strUom = sqRowHash.Rows[i]["uom"].ToString();
                    strDescription = sqRowHash.Rows[i]["description"].ToString();
                }

                // An empty photo falls back to strImageNotFound, which is decoded as Base64 like a
                // stored photo.
                if (string.IsNullOrEmpty(strPhoto))
                {
                    strPhoto = braviNexClass.strImageNotFound;
                }

                var base64EncodedBytes = Convert.FromBase64String(strPhoto);
                // The factory builds a new MemoryStream over the same bytes on each call, so the
                // image can be loaded again after an earlier stream is closed.
                trProductIV.Source = ImageSource.FromStream(() => new MemoryStream(base64EncodedBytes));

                trProductNameLB.Text = strProductName;
                trProductPriceLB.Text = strPrice;

                // The description is decoded only when trBase64Check accepts it; other text is
                // shown unchanged.
                if (vellaNixCore.vellaNixCore.trBase64Check(strDescription))
                {
                    strDescription = vellaNixCore.vellaNixCore.trDecodeFromBase64(strDescription);
                }

                trProductDesLB.Text = strDescription;
                trProductCodeLB.Text = strCode;

                // Without a unit of measure the slash label is hidden, so the price is not
                // followed by an empty unit.
                if (!string.IsNullOrEmpty(strUom))
                {
                    trProductUomLB.Text = strUom;

                    trUomLB.Text = "( " + strUom + " )";
                }
                else
                {
                    trProductSlashLB.IsVisible = false;
                }

                Title = strProductName;

                // Computes the first subtotal from whatever quantity the label holds when the page
                // is built.
                trUpdateSubTotal(trTotalQtyLB.Text);
            }
        }

        async void trCartIV_Clicked(object sender, EventArgs e)
        {
            // Opens the cart page on top of this one.
            await Navigation.PushAsync(new MyCartPage());
        }

        void trHomeIV_Clicked(object sender, EventArgs e)
        {
            // Opens the main page modally inside a new NavigationPage that uses the app's bar
            // colour and white bar text.
            Navigation.PushModalAsync(
            new NavigationPage(new Nav.MainPage())
            {
                BarBackgroundColor = Color.FromHex(App.strBarColor),
                BarTextColor = Color.White
            });
        }

        /// <summary>
        /// An empty quantity, or any text containing '-', shows a subtotal of 0 and leaves the text
        /// as typed. More than two decimals are cut, not rounded: "3.456" becomes "3.45". Setting
        /// Text raises this handler again with the shorter text, and the subtotal is then
        /// recomputed.
        /// </summary>
        void trTotalQtyLB_TextChanged(object sender, TextChangedEventArgs e)
        {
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

            if(trTotalQtyLB.Text.Contains("."))
            {
                string[] strArr = trTotalQtyLB.Text.Split('.');

                if(strArr[1].Length > 2)
                {
                    trTotalQtyLB.Text = strArr[0] + "." + strArr[1].Substring(0, 2);
                }
            }

            trUpdateSubTotal(trTotalQtyLB.Text);
        }

        /// <summary>
        /// One is subtracted only when the value is above 1, so 2.50 becomes 1.50 and 1.50 becomes
        /// 0.50. At 1 or below, the value is only reformatted and a warning is shown. Unparseable
        /// text is reset to "1.00". The subtotal follows through the TextChanged handler.
        /// </summary>
        void Minus_Tapped(object sender, EventArgs e)
        {
            string strOldQty = trTotalQtyLB.Text;

            double dOldQty = 0;

            if (double.TryParse(strOldQty, out dOldQty))
            {
                if (dOldQty > 1)
                {
                    dOldQty -= 1;

                    trTotalQtyLB.Text = string.Format("{0:0.00}", dOldQty);
                }
                else
                {
                    trTotalQtyLB.Text = string.Format("{0:0.00}", dOldQty);

                    braviNexClass.trShowInteractive(
                        braviNexClass.trShowWarningAlert(AppResources.AppResources.Attention,
                                                              AppResources.AppResources.QtyGreaterThan));
                }
            }
            else
            {
                trTotalQtyLB.Text = "1.00";

                braviNexClass.trShowInteractive(
                       braviNexClass.trShowWarningAlert(AppResources.AppResources.Attention,
                                                              AppResources.AppResources.InvalidQty));
            }
        }

        /// <summary>
        /// The limit is checked before adding, so 999998.50 still becomes 999999.50, and only
        /// values of 999999 or more are refused with a warning. Unparseable text is reset to
        /// "1.00".
        /// </summary>
        void Plus_Tapped(object sender, EventArgs e)
        {
            string strOldQty = trTotalQtyLB.Text;

            double dOldQty = 0;

            if (double.TryParse(strOldQty, out dOldQty))
            {
                if(dOldQty < 999999)
                {
                    dOldQty += 1;

                    trTotalQtyLB.Text = string.Format("{0:0.00}", dOldQty);
                }
                else
                {
                    trTotalQtyLB.Text = string.Format("{0:0.00}", dOldQty);

                    braviNexClass.trShowInteractive(
                        braviNexClass.trShowWarningAlert(AppResources.AppResources.Attention,
                                                              AppResources.AppResources.QtyNotGreaterThan));
                }

                
            }
            else
            {
                trTotalQtyLB.Text = "1.00";

                braviNexClass.trShowInteractive(
                       braviNexClass.trShowWarningAlert(AppResources.AppResources.Attention,
                                                              AppResources.AppResources.InvalidQty));
            }

            // Recomputes the subtotal directly from the new text.
            trUpdateSubTotal(trTotalQtyLB.Text);
        }

        void AddToCart_Tapped(object sender, EventArgs e)
        {
            string strProduct = trProductNameLB.Text;
            string strCode = trProductCodeLB.Text;
            string strUPrice = trProductPriceLB.Text;
            string strQty = trTotalQtyLB.Text;
            string strSubTotal = trTotalPriceLB.Text;
            string strUom = trProductUomLB.Text;

            string strRemark = string.Empty;

            double dQty = 0;

            // When parsing fails, dQty stays 0, so text that is not a number is refused by the
            // check below.
            double.TryParse(strQty, out dQty);

            if (string.IsNullOrEmpty(strQty) || dQty <= 0)
            {
                braviNexClass.trShowInteractive(
                braviNexClass.trShowWarningAlert(AppResources.AppResources.InvalidQty,
                                                       AppResources.AppResources.CheckQtyAmount));

                return;
            }

            // The subtotal is recomputed from the shown price and quantity and must match the
            // shown subtotal exactly before anything is written to the cart.
            if (trPriceRechecking(strQty, strUPrice, strSubTotal))
            {
                trAddToCartExecution(strProduct, strCode, strUPrice, strQty, strSubTotal, strUom, strRemark);
            }
            else
            {
                braviNexClass.trShowInteractive(
                    braviNexClass.trShowWarningAlert(AppResources.AppResources.InvalidQty,
                                                         AppResources.AppResources.Reorder));
            }
        }

        /// <summary>
        /// Returns true only when both strings parse and "RM " plus the product in 0.00 format
        /// equals strSubTotal. For example, a quantity of "2.00" and a price of "12.5" need exactly
        /// "RM 25.00".
        /// </summary>
        bool trPriceRechecking(string strQty, string strUprice, string strSubTotal)
        {
            double dUprice = 0, dQty = 0, dSubtotal = 0;

            // The non-short-circuit & runs both TryParse calls, and the branch is taken only when
            // both succeed.
            if (double.TryParse(strQty, out dQty) & double.TryParse(strUprice, out dUprice))
            {
                dSubtotal = dUprice * dQty;

                string strCheckSubTotal = "RM " + string.Format("{0:0.00}", dSubtotal);

                if (strCheckSubTotal == strSubTotal)
                {
                    return true;
                }
            }

            return false;
        }

        void trAddToCartExecution(string strProduct, string strCode, string strUPrice, string strQty, string strSubTotal, string strUom, string strRemark)
        {
            // A code already in the cart is merged into the existing row. Otherwise a new row is
            // written, and the success alert's OK button returns to the previous page.
            if (trCheckIfProductExistInCart(strCode))
            {
                trEditCartExecution(strProduct, strCode, strUPrice, strQty, strSubTotal, strUom, strRemark);
            }
            else
            {
                if (braviNexClass.trUpdateCart(strProduct, strCode, strUPrice, strQty, strSubTotal, strUom, strRemark).StartsWith("Done"))
                {
                    var successAlert = braviNexClass
                        .trShowSuccessAlert(AppResources.AppResources.Done, AppResources.AppResources.CartSuccessAdd);

                    successAlert.OkButton.Action += async () =>
                    {
                        await Navigation.PopAsync(true);
                    };

                    braviNexClass.trShowInteractive(successAlert);
                }
                else
                {
                    braviNexClass.trShowInteractive(
                        braviNexClass.trShowErrorAlert(AppResources.AppResources.Error,
                                                              AppResources.AppResources.FailToAddCartItem));
                }
            }
        }

        bool trCheckIfProductExistInCart(string strCode)
        {
            // Quoting is the same as in trGetProductDetailInfo, so the same code text matches
            // here.
            string strCondition = "code='" + strCode?.Replace("'", "''") + "'";

            // A failed query, or one that returns no rows, is treated as "not in cart".
            if (braviNexClass.trGetDataFromSalesDb("cart_User", strCondition).StartsWith("Done"))
            {
                // Stored for trEditCartExecution, which reads the existing quantity from this
                // table.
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
            else
            {
                return false;
            }

        }

        void trEditCartExecution(string strProduct, string strCode, string strUPrice, string strQty, string strSubTotal, string strUom, string strRemark)
        {
            // The "unit" column of the first matching cart row holds the quantity already in the
            // cart.
            string strOldQty = sqRowHash.Rows[0]["unit"].ToString();
            double dOldQty = 0, dQty = 0, dUPrice = 0, dSubTotal = 0;

            bool isOldQtyParsed = double.TryParse(strOldQty, out dOldQty);
            bool isQtyParsed = double.TryParse(strQty, out dQty);
            bool isUPriceParsed = double.TryParse(strUPrice, out dUPrice);


            // Example: 2 in the cart plus 1.5 entered at a price of 10 gives 3.50 and "RM 35.00".
            // When any of the three values fails to parse, no sum is made, and the quantity as
            // parsed from strQty is written with a subtotal of "RM 0.00".
            if (isQtyParsed && isOldQtyParsed && isUPriceParsed)
            {
                dQty = dOldQty + dQty;

                dSubTotal = dQty * dUPrice;
            }

            strQty = string.Format("{0:0.00}", dQty);
            strSubTotal = "RM " + string.Format("{0:0.00}", dSubTotal);

            // The merged quantity and subtotal replace the stored ones. On success the OK button
            // returns to the previous page.
            if (braviNexClass.trEditCartItem(strProduct, strCode, strUPrice, strQty, strSubTotal, strUom, strRemark).StartsWith("Done"))
            {
                var successAlert = braviNexClass
                    .trShowSuccessAlert(AppResources.AppResources.Succeed, AppResources.AppResources.CartSuccessAdd);

                successAlert.OkButton.Action += async () =>
                {
                    await Navigation.PopAsync(true);
                };

                InteractiveAlerts.Instance.ShowAlert(successAlert);
            }
            else
            {
                InteractiveAlerts.Instance.ShowAlert(braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, AppResources.AppResources.FailToAddCartItem));
            }
        }

        /// <summary>
        /// Writes the subtotal in the same "RM " and 0.00 format that trPriceRechecking compares
        /// against, so the two formats must stay the same. When either value fails to parse, the
        /// label keeps its previous text.
        /// </summary>
        void trUpdateSubTotal(string strQty)
        {
            double dUprice = 0, dQty = 0, dSubtotal = 0;

            if(double.TryParse(strQty, out dQty) & double.TryParse(trProductPriceLB.Text, out dUprice))
            {
                dSubtotal = dUprice * dQty;

                trTotalPriceLB.Text = "RM " + string.Format("{0:0.00}", dSubtotal);
            }
        }
    }
}
