/*
 * Loads the signed-in user's cart into a bindable list of CartItem rows. A load or refresh command
 * calls trGetDataFromSalesDb for the cart table and then reads the rows from the shared
 * braviNexClass.sqRowHash. Each row is mapped to a CartItem with a category image and a readable
 * photo list. The view model then drives MyCartPage through its GetInstance singleton: it enables
 * or disables the order button, shows an empty-cart alert and recomputes the total.
 */
using mivanor.Class;
using mivanor.Pages;
using vellaNixCore;
using Newtonsoft.Json.Linq;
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
    class MyCartViewModel : BaseViewModel
    {
        private ObservableCollection<CartItem> _Items;
        public ObservableCollection<CartItem> Items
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

        private Command _RefreshItemsCommand;
        public Command RefreshItemsCommand
        {
            get { return _RefreshItemsCommand; }
            set
            {
                if (object.Equals(_RefreshItemsCommand, value))
                    return;

                _RefreshItemsCommand = value;
                OnPropertyChanged("RefreshItemsCommand");
            }
        }

        /// <summary>
        /// Points at the shared result table of the latest load; it is reassigned to
        /// braviNexClass.sqRowHash whenever rows are found, so it holds a reference, not a separate
        /// copy.
        /// </summary>
        DataTable sqRowHash = new DataTable();

        public MyCartViewModel()
        {
            Items = new ObservableCollection<CartItem>();

            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());

            RefreshItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        private async Task ExecuteLoadItemsCommand()
        {
            // Drops the request while a load is running, so two loads cannot clear and fill Items
            // at the same time.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                Items.Clear();

                await trLoadCart();
                // The total is recomputed only after trLoadCart finishes, so it reflects the rows
                // just added; if loading throws, this call is skipped.
                MyCartPage.GetInstance().trGetTotal();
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
        /// Reads the cart_User table with no filter, skips the order-info row and shows only rows
        /// whose ref4 equals the signed-in user id. Ordering is enabled only when a row is shown.
        /// </summary>
        private async Task trLoadCart()
        {
            string strCartItemCode, strCartItemName = string.Empty;
            string strPhotoLstDisplay = string.Empty;
            string strCartItemQty, strCartItemUOM = string.Empty;
            string strCartItemPrice, strCartItemSubTotal = string.Empty;
            string strCartItemCategory, strCartItemRemark = string.Empty;

            string strPhotoLst = string.Empty;

            string strItemUserId = string.Empty;

            // Code value of the row that holds order details rather than an item; rows with this
            // code are skipped.
            string strActionRemark = "orderInfo";

            string strTableName = "cart_User";
            // An empty filter asks for the whole table; the owner check happens later, row by row.
            string strFilter = string.Empty;

            string strReturn = trGetDataFromSalesDb(strTableName, strFilter);
            // Only a reply starting with Done counts as a successful read; anything else is
            // treated as an empty cart.
            if (strReturn.StartsWith("Done"))
            {
                if (braviNexClass.sqRowHash.Rows.Count > 0)
                {
                    sqRowHash = braviNexClass.sqRowHash;

                    for (int i = 0; i < sqRowHash.Rows.Count; i++)
                    {
                        if (sqRowHash.Rows[i]["code"].ToString() != strActionRemark)
                        {
                            // Column map: ref1 is the unit of measure, ref2 the category key, ref3
                            // the Base64 photo list and ref4 the owner's user id.
                            strCartItemCode = sqRowHash.Rows[i]["code"].ToString();
                            strCartItemName = sqRowHash.Rows[i]["name"].ToString();

                            strCartItemCategory = sqRowHash.Rows[i]["ref2"].ToString();
                            strPhotoLst = sqRowHash.Rows[i]["ref3"].ToString();

                            strCartItemPrice = sqRowHash.Rows[i]["price"].ToString();
                            strCartItemQty = sqRowHash.Rows[i]["unit"].ToString();
                            strCartItemUOM = sqRowHash.Rows[i]["ref1"].ToString();
                            strCartItemSubTotal = sqRowHash.Rows[i]["total"].ToString();
                            strCartItemRemark = sqRowHash.Rows[i]["remark"].ToString();

                            strItemUserId = sqRowHash.Rows[i]["ref4"].ToString();

                            string strImgSource = string.Empty;

                            HomeCategoryCol myCategoryRow = new HomeCategoryCol();
                            // A category key not found in SplashCategory leaves strImgSource
                            // unchanged, and the Base64 check below then decides whether the
                            // fallback image is used.
                            if (vellaNixCore.vellaNixCore.SplashCategory.TryGetValue(strCartItemCategory, out myCategoryRow))
                            {
                                strImgSource = myCategoryRow.CatImage;
                            }
                            if (!vellaNixCore.vellaNixCore.trBase64Check(strImgSource))
                            {
                                strImgSource = braviNexClass.strImageNotFound;
                            }

                            // Decoded once here, so every opening of the image source reuses the
                            // same bytes.
                            byte[] imageBytes = System.Convert.FromBase64String(strImgSource);
                            ImageSource PhotoSource = ImageSource.FromStream(() => new MemoryStream(imageBytes));

                            List<string> getPhotoLst = new List<string>();
                            Dictionary<string, string> myDict;
                            // A photo list that fails to parse is not treated as an error; the
                            // display text is simply empty. Example: the objects {"a":"2"} and
                            // {"b":"1"} give "a(2), b(1)".
                            if (trParseJson(strPhotoLst, out myDict) == true)
                            {
                                foreach (KeyValuePair<string, string> entry in myDict)
                                {
                                    getPhotoLst.Add(entry.Key + "(" + entry.Value + ")");
                                }
                            }
                            strPhotoLstDisplay = string.Join(", ", getPhotoLst);

                            if (strItemUserId == vellaNixCore.vellaNixCore.strUserId)
                            {
                                // CartPhotoLstJson keeps the raw Base64 text from ref3 next to the
                                // readable form, and CartRef2 keeps the category key.
                                CartItem row = new CartItem
                                {
                                    CartCode = strCartItemCode,
                                    CartImageSource = PhotoSource,
                                    CartPhotoLstJson = strPhotoLst,
                                    CartPhotoLstDisplay = strPhotoLstDisplay,
                                    CartName = strCartItemName,
                                    CartQty = strCartItemQty,
                                    CartUOM = strCartItemUOM,
                                    CartUPrice = strCartItemPrice,
                                    CartSubTotal = strCartItemSubTotal,
                                    CartRef2 = strCartItemCategory
                                };
                                Items.Add(row);
                            }
                        }
                    }

                    // Checked after the loop, so a table holding only the order-info row or other
                    // users' rows still counts as an empty cart.
                    MyCartPage.GetInstance().trSubmitOrderBtn_IsEnabled(Items.Count > 0);
                    if (Items.Count == 0)
                        braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert("Cart is empty", ""));
                }
                else
                {
                    // A successful read that returns no rows at all gets the same disabled button
                    // and alert.
                    MyCartPage.GetInstance().trSubmitOrderBtn_IsEnabled(false);
                    braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert("Cart is empty", ""));
                }
            }
            else
            {
                // To the user, a failed read looks the same as an empty cart; the text in
                // strReturn is not shown.
                MyCartPage.GetInstance().trSubmitOrderBtn_IsEnabled(false);
                braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert("Cart is empty", ""));
            }
        }

        /// <summary>
        /// Turns Base64 text holding one or more JSON objects into a flat key-to-text dictionary.
        /// It returns false instead of throwing when the text is not valid JSON.
        /// </summary>
        private static bool trParseJson(string strInput, out Dictionary<string, string> Return)
        {
            strInput = vellaNixCore.vellaNixCore.trDecodeFromBase64(strInput);
            Return = new Dictionary<string, string>();

            // Wrapping the text in brackets lets a bare object, or a comma-separated run of
            // objects, parse as an array. Example: {"a":1},{"b":2} becomes [{"a":1},{"b":2}].
            if (!strInput.StartsWith("["))
            {
                strInput = "[" + strInput;
            }
            if (!strInput.EndsWith("]"))
            {
                strInput = strInput + "]";
            }

            try
            {
                JArray jsonArray = JArray.Parse(strInput);

                foreach (JToken Info in jsonArray)
                {
                    // Each array element must be an object; any other element makes the cast
                    // throw, and the catch below handles it.
                    foreach (var Info2 in (JObject)Info)
                    {
                        string prop = Info2.Key;
                        string val = Info2.Value.ToString();
                        // A key repeated across objects makes Add throw, so the whole parse
                        // reports false, and Return keeps only the entries added before the
                        // repeat.
                        Return.Add(prop, val);
                    }
                }

                return true;
            }
            catch (Exception)
            {
                // Error parsing json string.
                return false;
            }
        }

    }
}
