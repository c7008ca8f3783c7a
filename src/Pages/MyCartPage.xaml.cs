/*
 * Shows the signed-in user's cart, totals its line prices and routes the user on to checkout. The
 * constructor styles the view, records itself as the static instance that GetInstance returns, and
 * binds a MyCartViewModel whose load command runs each time the page appears. The total and the
 * checkout routing both query sales data through braviNexClass, then read its shared sqRowHash
 * table straight after their own query. A successful delete reloads the list and the total only
 * once the success alert's OK button is pressed.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using FFImageLoading;
using mivanor.AppResources;
using mivanor.Class;
using mivanor.ViewModels;
using InteractiveAlert;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Image = Xamarin.Forms.Image;
using mivanor.Pages.Nav;

#endregion

namespace mivanor.Pages
{
    /// <summary>
    ///     Cart page xaml.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyCartPage
    {
        #region Prop

        public static string trTotalCartAmt { get; set; } = string.Empty;

        public static string strRemark { get; set; } = string.Empty;

        public static bool bReturn { get; set; } = false;
        public static bool bGet { get; set; } = false;
        public static bool bCancel { get; set; } = false;

        #endregion

        #region Fields

        /// <summary>
        /// Each new page overwrites this, so GetInstance returns the most recently constructed
        /// page, or null before any has been built.
        /// </summary>
        private static MyCartPage _instance;
        private MyCartViewModel viewModel;
        private DataTable sqRowHash = new DataTable();

		#endregion

        #region Cons
        public MyCartPage()
        {
            InitializeComponent();

			trInitView();
			
			_instance = this;
			
            BindingContext = viewModel = new MyCartViewModel();

            // ItemSelected fires only when the selection changes, so clearing it lets the same row
            // be tapped again.
            trMyCartListView.ItemSelected += (e, i) =>
            {
	            trMyCartListView.SelectedItem = null;
            };
        }
        #endregion

        #region Functions
        public static MyCartPage GetInstance()
        {
            return _instance;
        }

        private void trInitView()
        {
	        trCartListST.BackgroundColor = Color.FromHex(App.strBarColorLight);
	        
	        trCartTotalPayableTV.TextColor = Color.FromHex(App.strBarColorDark);
		    
            trSubmitOrderBtn.BackgroundColor = Color.FromHex(App.strBarColor);
        }

        protected override void OnAppearing()
        {
	        base.OnAppearing();
	        
	        // Reloading on every appearance means the list reflects edits or deletions made on
	        // pages pushed from here.
	        viewModel.LoadItemsCommand.Execute(null);
        }

        private void TrHomeIV_Clicked(object sender, EventArgs e)
        {
			Navigation.PushModalAsync(new NavigationPage(new MainPage())
			{
				BarBackgroundColor = Color.FromHex(App.strBarColor),
				BarTextColor = Color.White
			});
		}

		#region Additional Functions
		/// <summary>
		/// The colour follows the enabled state: the bar colour when enabled, light grey when
		/// disabled.
		/// </summary>
		public void trSubmitOrderBtn_IsEnabled(bool flag)
		{
			trSubmitOrderBtn.IsEnabled = flag;
			if (flag)
			{
				trSubmitOrderBtn.BackgroundColor = Color.FromHex(App.strBarColor);
			}
			else
			{
				trSubmitOrderBtn.BackgroundColor = Color.LightGray;
			}
		}

		/// <summary>
		/// Get Total Cart Item Price.
		/// </summary>
		public void trGetTotal()
		{
			double doPrice = 0.0;
			// Rows are filtered by ref4 equal to the user id, with single quotes doubled to stay
			// inside the SQL literal and a null id treated as empty. If the result text does not
			// start with Done, both labels are left unchanged.
			if (braviNexClass.trGetDataFromSalesDb("cart_User", "ref4='" + (vellaNixCore.vellaNixCore.strUserId ?? "").Replace("'", "''") + "'")
				.StartsWith(AppResources.AppResources.Done))
			{
				if (braviNexClass.sqRowHash.Rows.Count > 0)
				{
					// The shared result table is kept in a field because the next query through
					// braviNexClass refills braviNexClass.sqRowHash.
					sqRowHash = braviNexClass.sqRowHash;
					for (int i = 0; i < sqRowHash.Rows.Count; i++)
					{
						// Totals may carry a currency prefix, for example "RM 12.50" becomes
						// "12.50". Text that still fails to parse is skipped, so rows "RM 12.50",
						// "7" and "abc" sum to 19.50, shown as "RM 19.50".
						string strTotal = sqRowHash.Rows[i]["total"].ToString();
						if (strTotal.Contains("RM"))
						{
							strTotal = strTotal.Replace("RM", "").Replace(" ", "");
						}
						double tempPrice = 0.0;
						if (double.TryParse(strTotal, out tempPrice))
						{
							doPrice += tempPrice;
						}
					}

					// The price and payable labels always show the same sum; no extra charges are
					// added here.
					trCartTotalPriceTV.Text = "RM " + string.Format("{0:0.00}", doPrice);
					trCartTotalPayableTV.Text = "RM " + string.Format("{0:0.00}", doPrice);
				}
				else
				{
					trCartTotalPriceTV.Text = "RM " + string.Format("{0:0.00}", 0.0);
					trCartTotalPayableTV.Text = "RM " + string.Format("{0:0.00}", 0.0);
				}
			}
		}
		
		async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
		{
			CartItem item = args.SelectedItem as CartItem;
			if (item == null)
				return;

			var action = await DisplayActionSheet(AppResources.AppResources.CartOptions, AppResources.AppResources.Cancel, null, AppResources.AppResources.PreviewPhoto, AppResources.AppResources.Edit, AppResources.AppResources.Delete);
			if (action == AppResources.AppResources.PreviewPhoto)
			{
				await Navigation.PushAsync(new PhotoPreviewCollectionPage(item));
			}
			else if (action == AppResources.AppResources.Edit)
			{
				// CartQty must be integer text, because Int32.Parse throws on anything else.
				await Navigation.PushAsync(new PhotoCollectionPage(item.CartRef2, item.CartCode, item.CartUPrice, "edit", Int32.Parse(item.CartQty), item.CartName));
			}
			else if (action == AppResources.AppResources.Delete)
			{
				// The prompt names the quantity, unit, code and name so the user can see exactly
				// which line will be removed.
				var message = AppResources.AppResources.ConfirmToDelete + " " + item.CartQty + " " + item.CartUOM + " " + AppResources.AppResources.Of + " " + item.CartCode + "," + item.CartName + "  ?";
				if (await DisplayAlert(AppResources.AppResources.Attention, message, AppResources.AppResources.Yes, AppResources.AppResources.No))
				{
					trDeleteFromCartExecution(item.CartCode, item.CartRef2, item.CartQty);
				}
			}

			// This runs after every choice, Cancel included, so the row never stays selected.
			try
			{
				if (trMyCartListView.SelectedItem != null)
				{
					trMyCartListView.SelectedItem = null;
				}
			}
			catch (Exception)
			{ }
		}
		
		
		/// <summary>
		/// Delete the item from the cart.
		/// </summary>
		void trDeleteFromCartExecution(string strProdCode, string strProduct, string strQty)
		{
			// The photo delete is keyed on product code, CartRef2 and quantity together.
			if (braviNexClass.trDeleteCartItemPhoto(strProdCode,strProduct,strQty).StartsWith("Done"))
			{
				InteractiveAlertConfig successAlert =
					braviNexClass.trShowSuccessAlert(AppResources.AppResources.Succeed, AppResources.AppResources.ItemDeleteFromCart);
				// The refresh is tied to the OK button, so the list and total update only after
				// the alert is dismissed.
				successAlert.OkButton.Action += () =>
				{
					viewModel.LoadItemsCommand.Execute(null);
					trGetTotal();
				};
				braviNexClass.trShowInteractive(successAlert);
			}
			else
			{
				braviNexClass.trShowInteractive(
					braviNexClass.trShowErrorAlert(AppResources.AppResources.Error, AppResources.AppResources.FailToDeleteItemFromCart));
			}
		}

		/// <summary>
		/// Continue to payment confirmation or delivery address.
		/// </summary>
		async void trSubmitOrderBtn_OnClick(object sender, EventArgs e)
		{
			if (trCheckIfContainReceiptInfo()) //If got print info then skip the delivery address.
			{
				await Navigation.PushAsync(new PaymentConfirmationPage("check"));
			}
			else
			{
				await Navigation.PushAsync(new DeliveryAddressPage());
			}
		}
		
		/// <summary>
		/// Check if contain receipt Information 
		/// </summary>
		bool trCheckIfContainReceiptInfo()
		{
			// Receipt info counts as present only when the query succeeds, returns at least one
			// row and the first row's exPrint is non-empty. Every other case returns false, which
			// sends the user to the delivery address page.
			if (braviNexClass.trCheckForOrderInfo().StartsWith("Done"))
			{
				DataTable dtRow = braviNexClass.sqRowHash;
				if (dtRow.Rows.Count > 0)
				{
					if (string.IsNullOrEmpty(dtRow.Rows[0]["exPrint"].ToString()))
					{
						return false;
					}
					else
					{
						return true;
					}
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
		
		void trMyCartListView_Refreshing(object sender, EventArgs e)
		{
			viewModel.RefreshItemsCommand.Execute(null);
			// IsRefreshing is reset straight after Execute returns, whether or not the view
			// model's refresh has finished.
			trMyCartListView.IsRefreshing = false;
		} 

		#endregion
		#endregion

	}
}
