/*
 * Fills a bindable Products list with the products of one category. LoadItemsCommand passes its
 * string parameter to ExecuteLoadItemsCommand, which builds a filter, calls
 * braviNexClass.trGetProductInfo, then reads the rows that call leaves in the shared
 * braviNexClass.sqRowHash into ProductCol entries. After a successful load it tells
 * ProductsCollectionPage how many products there are.
 */
using System.Collections.ObjectModel;
using System.Data;
using Xamarin.Forms;
using mivanor.Class;
using System;
using vellaNixCore;
using mivanor.Pages;
using System.Threading.Tasks;
using System.Linq;
using InteractiveAlert;

namespace mivanor.ViewModels
{
    using vellaNixCore = global::vellaNixCore.vellaNixCore;
    public class ProductsViewModel
    {
        public ObservableCollection<ProductCol> Products { get; set; }
        public Command LoadItemsCommand { get; set; }

        DataTable sqRowHash = new DataTable();

        public ProductsViewModel()
        {
            Products = new ObservableCollection<ProductCol>();

            // Built as Command<string>, so the command parameter must be a string even though the
            // property is typed as Command.
            LoadItemsCommand = new Command<string>(async (string strCat) => await ExecuteLoadItemsCommand(strCat));
        }

        async Task ExecuteLoadItemsCommand(string strCategory)
        {
            string strReturn = string.Empty, strPhoto = string.Empty, strCode = string.Empty, strName = string.Empty, strPrice = string.Empty,
                strUom = string.Empty;
            bool bSlash = false, bUom = false;

            // A second load replaces the list instead of adding to it.
            Products.Clear();
            // The category is upper-cased and single quotes are doubled so it stays inside the
            // quoted literal, e.g. "kid's" gives category='KID''S'; a null category throws.
            string strKeyFilter = "category='" + strCategory.ToUpper().Replace("'", "''") + "'";

            strReturn = braviNexClass.trGetProductInfo(strKeyFilter);

            // Requires both a "Done" reply and at least one row; otherwise the list stays empty
            // and the page's span is left unchanged.
            if (strReturn.Contains("Done") && braviNexClass.sqRowHash.Rows.Count > 0)
            {
                // Takes a reference to the shared table, so this field sees later changes made to
                // it through braviNexClass.
                sqRowHash = braviNexClass.sqRowHash;

                for (int i = 0; i < sqRowHash.Rows.Count; i++)
                {
                    strPhoto = sqRowHash.Rows[i]["photo"].ToString();
                    strCode = sqRowHash.Rows[i]["code"].ToString();
                    strName = sqRowHash.Rows[i]["name"].ToString();
                    strPrice = sqRowHash.Rows[i]["price"].ToString();
                    strUom = sqRowHash.Rows[i]["uom"].ToString();

                    ImageSource imageSrc;

                    string strImg = strPhoto;
                    // Photos that fail the base64 check show braviNexClass.strImageNotFound.
                    if (vellaNixCore.trBase64Check(strImg))
                    {
                        imageSrc = ImageSource.FromStream(() =>
                        {
                            return new System.IO.MemoryStream(Convert.FromBase64String(strImg));
                        });
                    }
                    else
                    {
                        imageSrc = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(braviNexClass.strImageNotFound)));
                    }

                    // Each product shows the slash and unit only when it has a unit of its own.
                    bSlash = false;
                    bUom = false;
                    // A product with no unit hides both the slash and the unit.
                    if (!string.IsNullOrEmpty(strUom))
                    {
                        bSlash = true;
                        bUom = true;
                    }

                    // The currency is always "RM", and the text colour comes from App.strBarColor.
                    Products.Add(new ProductCol { Image = imageSrc, ProductCode = strCode, ProductName = strName, ProductCurrency = "RM", ProductPrice = strPrice, ProductUom = strUom, IsSlashVisible = bSlash, IsUomVisible = bUom, TextColor = Color.FromHex(App.strBarColor) });
                }

                // Sizes the page's collection layout from the number of products loaded.
                ProductsCollectionPage.GetInstance().trSetCVSpan(Products.Count);
            }
        }
    }
}
