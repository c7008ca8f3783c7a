/*
 * View model behind a pull-to-refresh control on the product list. Running RefreshCommand sets
 * IsRefreshing, re-initializes and resets the database through braviNexClass, and rebuilds the
 * shared SplashCategory dictionary and SplashCategoryL list from product rows. It then clears
 * IsRefreshing and asks the ProductCategoryCollectionPage instance to redraw. Setters raise
 * PropertyChanged so bound controls follow.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Windows.Input;
using System.Data;
using System.Linq;
using Xamarin.Essentials;

using vellaNixCore;
using mivanor.Class;

namespace mivanor.Pages
{
    using vellaNixCore = global::vellaNixCore.vellaNixCore;
    public class ProductRefreshViewModel : INotifyPropertyChanged
    {
        private bool isRefreshing;
        private Color _refreshColor;

        public Color refreshColor
        {
            get { return _refreshColor; }
            set
            {
                // Returning early on an equal value keeps bindings from getting change events that
                // change nothing.
                if (_refreshColor == value)
                {
                    return;
                }
                _refreshColor = value;
                this.OnPropertyChanged("refreshColor");
            }
        }

        public bool IsRefreshing
        {
            get { return isRefreshing; }
            set
            {
                if (isRefreshing == value)
                {
                    return;
                }
                isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
        }

        public ICommand RefreshCommand
        {
            get
            {
                // Each read of the property builds a new Command; the string parameter is handed
                // on but the reload does not use it.
                return new Command<string>(async (strOpt) =>
                {
                    await RefreshItemsAsync(strOpt);
                });
            }
        }

        public ProductRefreshViewModel()
        {
            refreshColor = Color.FromHex(App.strBarColor);
        }

        async Task RefreshItemsAsync(string strOpt)
        {
            // Raising the flag before the await shows the refresh indicator for the whole reload.
            IsRefreshing = true;
            await trInitDBAndStartPollData();
            IsRefreshing = false;
        }

        async Task trInitDBAndStartPollData()
        {
            // Both collections are emptied first, so if initialization reports an error they stay
            // empty and the page below redraws with no categories.
            vellaNixCore.SplashCategory.Clear();
            vellaNixCore.SplashCategoryL.Clear();

            string strResult = braviNexClass.trInitSqOkop();
            // Failure is detected by the substring "Error" in the returned text; the alert is
            // shown and the reset is skipped.
            if (strResult.Contains("Error")) braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, strResult));
            else
            {
                strResult = await braviNexClass.trResetOkopMainDB();
                // Categories are rebuilt only when the reset result starts with "Done".
                if (strResult.StartsWith("Done")) trGetCategoryGroup();
            }

            // The page redraw runs on every path, error or not.
            ProductCategoryCollectionPage productCategoryCollectionPage = ProductCategoryCollectionPage.GetInstance();
            productCategoryCollectionPage.trRefreshView();
        }

        void trGetCategoryGroup()                               // Get Category Group List from Product Hash
        {
            List<String> CatKeys = new List<string>();

            string strResult = braviNexClass.trGetProductInfo("");
            if (strResult.Contains("Done") && braviNexClass.sqRowHash.Rows.Count > 0)
            {
                DataTable dtProductInfo = braviNexClass.sqRowHash;
                for (int i = 0; i < dtProductInfo.Rows.Count; i++)
                {
                    string strCat = dtProductInfo.Rows[i]["category"].ToString();
                    // Duplicates are checked ignoring case, so the first row of each category
                    // supplies its photo: rows "Shoes", "shoes", "Bags" give two entries, with
                    // Shoes using the first row's photo.
                    if (!CatKeys.Where(o => string.Equals(strCat, o, StringComparison.OrdinalIgnoreCase)).Any())
                    {
                        CatKeys.Add(strCat);
                        AddToCategoryDic(vellaNixCore.SplashCategory, strCat, dtProductInfo.Rows[i]["photo"].ToString());
                    }
                };
            }
        }

        static void AddToCategoryDic(Dictionary<string, HomeCategoryCol> category, string strCategory, string strImage)
        {
            HomeCategoryCol CatInform = new HomeCategoryCol();

            CatInform.Category = strCategory;
            // A photo that fails the Base64 check is swapped for the not-found image.
            if (!vellaNixCore.trBase64Check(strImage)) strImage = braviNexClass.strImageNotFound;
            CatInform.CatImage = strImage;
            // The key check keeps Add from throwing on an existing key and keeps SplashCategoryL
            // in step, one name per added key.
            if (!category.ContainsKey(CatInform.Category))
            {
                category.Add(CatInform.Category, CatInform);
                vellaNixCore.SplashCategoryL.Add(strCategory);
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
