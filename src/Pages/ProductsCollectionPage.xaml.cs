/*
 * Lists the products of one category and opens a photo page for the product the user taps. The
 * constructor saves the category, loads the items through a view model with that category as the
 * command parameter, and drops the cart toolbar item when the cart module is off. The static
 * instance lets GetInstance return the page for calls such as trSetCVSpan.
 */
using mivanor.AppResources;
using mivanor.Class;
using mivanor.Pages.Nav;
using mivanor.ViewModels;
using System;

using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mivanor.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductsCollectionPage : ContentPage
    {
        private ProductsViewModel viewModel;
        private string _strCategory = string.Empty;
        private static ProductsCollectionPage _instance;
        public ProductsCollectionPage(string strCategory)
        {
            InitializeComponent();
            Title = strCategory;
            _strCategory = strCategory;
            // Each newly built page replaces the stored instance, so GetInstance returns the most
            // recent one.
            _instance = this;
            trCheckModule();
            BindingContext = viewModel = new ProductsViewModel();
            viewModel.LoadItemsCommand.Execute(strCategory);
        }
        public static ProductsCollectionPage GetInstance()
        {
            return _instance;
        }
        private void trCheckModule()
        {
            // Only a value of 0 removes the cart toolbar item; any other value keeps it.
            if (sInfo.CartModule == 0)
            {
                ToolbarItems.Remove(trCartTI);
            }
        }
        void trHomeIV_Clicked(object sender, EventArgs e)
        {
            Navigation.PushModalAsync(new NavigationPage(new MainPage())
            {
                BarBackgroundColor = Color.FromHex(App.strBarColor),
                BarTextColor = Color.White
            });
        }
        async void trCartIV_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new MyCartPage());
        }
        private async void trCategoryCV_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first selected item is used; an empty selection or a non-ProductCol item
            // returns early.
            var trItem = e.CurrentSelection.FirstOrDefault() as ProductCol;
            if (trItem == null)
                return;

            await Navigation.PushAsync(new PhotoCollectionPage(_strCategory, trItem.ProductCode,
                trItem.ProductPrice, "new", 10, trItem.ProductName));

            try
            {
                // Clearing the selection lets the same product be tapped again; the resulting
                // empty-selection event is stopped by the null check above.
                if (this.trProductsCV.SelectedItem != null)
                {
                    trProductsCV.SelectedItem = null;
                }
            }
            catch (Exception)
            {
                
            }

        }
        public void trSetCVSpan(int count)
        {
            // The layout becomes a single-column vertical grid only on iOS with a count of 1;
            // otherwise it is unchanged.
            if (Device.RuntimePlatform == "iOS" && count == 1)
            {
                trProductsCV.ItemsLayout = new GridItemsLayout(1, ItemsLayoutOrientation.Vertical);
            }
        }
    }
}
