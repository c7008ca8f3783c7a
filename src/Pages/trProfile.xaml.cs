/*
 * Code-behind for a Xamarin.Forms page whose layout comes from XAML that is compiled at build
 * time; the constructor builds that layout, and the methods use the sender/EventArgs signature of
 * button Clicked and entry Completed events.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mivanor.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class trProfile : ContentPage
	{
		public trProfile()
		{
			// Creates the controls declared in the XAML; named elements stay null until this runs.
			InitializeComponent();
		}

		async void trConfirmBtn_Clicked(object sender, System.EventArgs e)
		{
		}

		void trFullNameET_Completed(object sender, System.EventArgs e)
		{
		}

		void trRemarkET_Completed(object sender, System.EventArgs e)
		{
		}

		void trEmailET_Completed(object sender, System.EventArgs e)
		{
		}

		void trPhoneET_Completed(object sender, System.EventArgs e)
		{
		}

		void trAdd1ET_Completed(object sender, System.EventArgs e)
		{
		}

		void trAdd2ET_Completed(object sender, System.EventArgs e)
		{
		}

		void trPostcodeET_Completed(object sender, System.EventArgs e)
		{
		}

		void trCityET_Completed(object sender, System.EventArgs e)
		{
		}

		void trStateET_Completed(object sender, System.EventArgs e)
		{
		}

		void trCountryET_Completed(object sender, System.EventArgs e)
		{
		}
	}
}
