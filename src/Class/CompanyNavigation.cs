using Xamarin.Forms;

namespace mivanor.Class
{
	/// <summary>
	/// A shop that the navigation list shows, with where it is.
	/// </summary>
	public class CompanyNavigation
	{
		public ImageSource Image { get; set; }
		public string CompanyImage { get; set; }
		public string CompanyName { get; set; }
		public string CompanyRegNo { get; set; }
		public string CompanyAddress { get; set; }
		public string CompanyContactNumber { get; set; }
		public string CompanyLongitude { get; set; }
		public string CompanyLatitude { get; set; }
	}
}
