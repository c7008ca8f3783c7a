/*
 * Root menu page that colours the navigation bar, keeps the newest instance statically, and
 * intercepts the back button to close the menu or confirm app exit.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using mivanor;

namespace mivanor.Pages.Nav
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MainPage : MasterDetailPage
	{
		/// <summary>
		/// Set by each constructor call, so GetInstance returns null until a page is built and the
		/// newest page after that.
		/// </summary>
		private static MainPage _instance = null;

		public MainPage()
		{
			InitializeComponent();

			NavigationPage.SetHasNavigationBar(this, false);

			navigation.BarBackgroundColor = Color.FromHex(App.strBarColor);
			navigation.BarTextColor = Color.White;

			trMasterDetailPage.IsPresented = false;

			_instance = this;
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();
		}

		public static MainPage GetInstance()
		{
			return _instance;
		}

		public void trHideMenu()
		{
			trMasterDetailPage.IsPresented = false;
		}

		protected override bool OnBackButtonPressed()
		{
			if (this.trMasterDetailPage.IsPresented == true)
			{
				this.trMasterDetailPage.IsPresented = false;
			}
			else if (this.trMasterDetailPage.IsPresented == false)
			{
				// The prompt is awaited later on the UI thread, while this method has already
				// returned.
				Device.BeginInvokeOnMainThread(async () =>
				{
					bool answer = await DisplayAlert("Close Application", "Are you sure you want to close application?", "Yes", "No");
					if (answer == true)
					{
						System.Diagnostics.Process.GetCurrentProcess().CloseMainWindow();
					}
					return;
				});
			}
			// True blocks default back handling in both branches, so the app closes only via the
			// prompt.
			return true;
		}
	}
}
