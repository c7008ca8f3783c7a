using Xamarin.Forms;

namespace mivanor.Class
{
	/// <summary>
	/// An e-wallet product that the e-wallet page lists.
	/// </summary>
	public class clsG1Wallet
	{
		public string strCode { get; set; }
		public string strName { get; set; }
		public string strDesc { get; set; }
		public string strCategory { get; set; }
		public string strKey { get; set; }
		public string strPhoto { get; set; }
		public ImageSource Image { get; set; }
	}
}
