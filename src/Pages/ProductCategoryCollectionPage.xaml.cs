/*
 * The page shows a banner and the product categories held in the static
 * vellaNixCore.SplashCategory collection, and it opens a product list for the category the user
 * picks. Tapping the refresh image rebuilds everything in order: it initialises SQLite, resets the
 * main database from the server, fills vellaNixCore.dicPhoto, rebuilds SplashCategory and
 * SplashCategoryL from the local product rows, and then has the category view model refresh. These
 * static collections and request fields are shared state that the rebuild clears and refills in
 * place. Each step shows its own loading alert and disposes it when the step ends.
 */
using mivanor.AppResources;
using mivanor.Class;
using vellaNixCore;
using InteractiveAlert;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using mivanor.Pages.Nav;
using mivanor.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mivanor.Pages
{
    using vellaNixCore = global::vellaNixCore.vellaNixCore;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductCategoryCollectionPage : ContentPage
    {
        BannerAdvViewModel BannerViewModel = null;
        CategoryViewModel categoryViewModel = null;
        /// <summary>
        /// Holds the most recently constructed page for GetInstance, so it is null until a page has
        /// been built.
        /// </summary>
        static ProductCategoryCollectionPage _instance;

        //Constructor Function
        public ProductCategoryCollectionPage()
        {
            InitializeComponent();
            _instance = this;

            //init the view.
            trInitView();

            //show page title = categories
            Title = AppResources.AppResources.ProductsCategory;

            trBannerAdvSL.BindingContext = BannerViewModel = new BannerAdvViewModel();
            // The "banner" argument is handed to the banner view model's load command.
            BannerViewModel.LoadItemsCommand.Execute("banner");

            trCheckModule();

            //Trang mục
            trCategoryLB.Text = AppResources.AppResources.Categories;

            // When iOS has exactly one category, the layout from markup is replaced with a
            // one-column vertical grid.
            if (Device.RuntimePlatform == "iOS" && vellaNixCore.SplashCategory.Count() == 1)
            {
                trCategoryCV.ItemsLayout = new GridItemsLayout(1, ItemsLayoutOrientation.Vertical);                
            }

            trCategoryCV.BindingContext = categoryViewModel = new CategoryViewModel();

            //Reload button action.
            var tapGestureRecognizer = new TapGestureRecognizer();
            // The handler only starts the async reload and does not wait for it, so errors from
            // the reload do not come back to the gesture.
            tapGestureRecognizer.Tapped += (s, e) => OnReloadClicked();
            trRefreshIV.GestureRecognizers.Add(tapGestureRecognizer);
        }

        private void trInitView()
        {
            trCategoryLB.TextColor = Color.FromHex(App.strBarColor);
        }

        public static ProductCategoryCollectionPage GetInstance()
        {
            return _instance;
        }
        /// <summary>
        /// When sInfo.CartModule is 0, the cart toolbar item is removed from this page.
        /// </summary>
        private void trCheckModule()
        {
            if (sInfo.CartModule == 0)
            {
                ToolbarItems.Remove(trCartTI);
            }
        }
        private void trHomeIV_Clicked(object sender, EventArgs e)
        {
            // The modal push is not awaited, so the handler returns before the navigation
            // finishes.
            Navigation.PushModalAsync(new NavigationPage(new MainPage())
            {
                BarBackgroundColor = Color.FromHex(App.strBarColor),
                BarTextColor = Color.White
            });
        }

        private async void trCartIV_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new MyCartPage());
        }

        public void trRefreshView()
        {
            categoryViewModel.RefreshCommand.Execute(null);
        }

        //Category on choosen event
        async void trCategoryCV_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var obj = e.CurrentSelection.FirstOrDefault() as HomeCategoryCol;
            // This also catches the event raised by the reset below, where CurrentSelection is
            // empty.
            if (obj == null)
                return;

            await Navigation.PushAsync(new ProductsCollectionPage(obj.Category));

            // The selection is cleared after the push so the same category can fire
            // SelectionChanged again. The change raises this handler once more with no selection,
            // and the null check above ends that call.
            try
            {
                if (trCategoryCV.SelectedItem != null)
                    trCategoryCV.SelectedItem = null;
            }
            catch (Exception)
            {

            }
        }

        private async void OnReloadClicked()
        {
            await trInitDBAndStartPollData();
        }

        //================ Data related functions ================================
        //Init databse and download data from server
        private async System.Threading.Tasks.Task trInitDBAndStartPollData()
        {
            //First clear all valid data
            vellaNixCore.SplashCategory.Clear();
            // Both lists are cleared before any step can fail. If the reset fails, the later
            // rebuild is skipped and the view refreshes onto empty lists.
            vellaNixCore.SplashCategoryL.Clear();

            //Step 1. Init sqlite.
            string strReturn = braviNexClass.trInitSqOkop();

            // An error is found by looking for the substring "Error" in the returned text, not by
            // an exception.
            if (strReturn.Contains("Error"))
            {
                braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert("Error", strReturn));
                trRefreshView();
                return;
            }

            //Step 2. Show loading...

            InteractiveAlertConfig IAC = braviNexClass.trShowLoadingAlert("Reloading...", "");
            var loading = braviNexClass.trShowInteractive(IAC);

            //3. ready to download all data
            await System.Threading.Tasks.Task.Run(async () =>
            {
                // The closure writes to the outer strReturn. It is read only after the awaited
                // task ends, so the result is in place by then.
                strReturn = await braviNexClass.trResetOkopMainDB();
            });

            //First dispose old show
            loading.Dispose();

            //No Error then proceed to rebuild badge counting.
            if (strReturn.StartsWith("Done"))
            {
                //Step 4. Get photo
                await trGetPhotoCol();

                //Step 5. Build Category
                trGetCategoryGroup();
            }

            //Refresh the view if required.
            trRefreshView();
        }

        /// <summary>
        /// Sets three static request fields on vellaNixCore and then calls trSendToG1Server with
        /// 30. Reply records are then read from vellaNixCore.strListData as pipe-separated text.
        /// </summary>
        private async System.Threading.Tasks.Task trGetPhotoCol()
        {
            //First clear all photo data
            vellaNixCore.dicPhoto.Clear();
            string strReturn = string.Empty;

            //0. Show start processing message
            InteractiveAlertConfig IAC = braviNexClass.trShowLoadingAlert("Getting Photo...", "");
            var loading = braviNexClass.trShowInteractive(IAC);

            await System.Threading.Tasks.Task.Run(async () =>
            {
                vellaNixCore.strAction = "custGetMercProductListSlave";
                vellaNixCore.strRemark = vellaNixCore.strMercId;
                vellaNixCore.strRef3 = vellaNixCore.strUserId;
                strReturn = await vellaNixCore.trSendToG1Server(30);
            });


            if (strReturn.StartsWith("Done"))
            {
                if (vellaNixCore.strListData.Count > 0)
                {
                    string strId = string.Empty;
                    string strImage = string.Empty;

                    foreach (string strRecord in vellaNixCore.strListData)
                    {
                        string[] strParam = strRecord.Split('|');
                        // A record needs at least 19 fields so that index 18 exists. A record with
                        // 18 fields (indexes 0 to 17) is skipped without notice.
                        if (strParam.Count() > 18)
                        {
                            strId = strParam[2];
                            strImage = strParam[18];


                            //Do not allow duplicated image.                    
                            if (!vellaNixCore.dicPhoto.ContainsKey(strId))
                            {
                                vellaNixCore.dicPhoto.Add(strId,
                                new Photo
                                {
                                        id = strId,
                                        strImage = strImage,
                                        ordered = 0,
                                        strPaperSize = string.Empty,
                                        strPaperType = string.Empty,
                                });
                            }

                        }
                    }
                }
            }
            else
            {
                // On any reply not starting with "Done", an error alert is shown and dicPhoto
                // stays empty from the clear above.
                braviNexClass.trShowInteractive(braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, strReturn));
            }

            // The alert is disposed on both the success and the error path.
            loading.Dispose();
        }

        //build the products category into list and dictionary formation
        private void trGetCategoryGroup()
        {
            vellaNixCore.SplashCategory.Clear();
            vellaNixCore.SplashCategoryL.Clear();

            // The call fills braviNexClass.sqRowHash, which is read below. Success here is tested
            // with Contains("Done"), while the other steps use StartsWith.
            string strResult = braviNexClass.trGetProductInfo(string.Empty);

            if (strResult.Contains("Done"))
            {
                if (braviNexClass.sqRowHash.Rows.Count > 0)
                {
                    List<string> strCatRecord = new List<string>();

                    DataTable dt = braviNexClass.sqRowHash;

                    for(int i = 0; i < dt.Rows.Count; i++)                    
                    {
                        string strCat = dt.Rows[i]["category"].ToString();
                        // The duplicate check ignores case. With rows "Shoes", "shoes", "SHOES",
                        // only "Shoes" is kept, along with the photo from its row.
                        var result = strCatRecord.Where(o => string.Equals(strCat, o, StringComparison.OrdinalIgnoreCase));

                        if (!result.Any())
                        {
                            strCatRecord.Add(strCat);
                            // Each category takes the photo from its first row in table order.
                            AddToCategoryDic(vellaNixCore.SplashCategory, strCat, dt.Rows[i]["photo"].ToString());
                        }
                    }
                }
            }            
        }

        /// <summary>
        /// Adds a category tile to the dictionary and its name to SplashCategoryL only when the key
        /// is not already there. For names added here, the list order follows the order of
        /// insertion.
        /// </summary>
        private static void AddToCategoryDic(Dictionary<string, HomeCategoryCol> category, string strCategory, string strImage)
        {
            var item = new HomeCategoryCol();
            item.Category = strCategory;

            // Any image text that fails the Base64 check, empty text included, is replaced with
            // braviNexClass.strImageNotFound.
            if(!vellaNixCore.trBase64Check(strImage))
                strImage = braviNexClass.strImageNotFound;                

            item.CatImage = strImage;

            if (!category.ContainsKey(item.Category))
            {
                category.Add(item.Category, item);
                vellaNixCore.SplashCategoryL.Add(strCategory);
            }
        }
    }
}
