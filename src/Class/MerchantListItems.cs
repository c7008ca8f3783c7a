using Xamarin.Forms;

namespace mivanor.Class
{
	/// <summary>
	/// One merchant of the merchant list.
	/// </summary>
	public class MerchantListItems
	{
		public ImageSource ImageSource { get; set; }
		public string Name { get; set; }
		public string RegistrationNo { get; set; }
		public string Address { get; set; }
		public string Phone { get; set; }
	}
}
