using Xamarin.Forms;

namespace mivanor.Class
{
	/// <summary>
	/// One row of the invoice list.
	/// </summary>
	public class InvoiceItem
	{
		public ImageSource InvoiceImageSource { get; set; }
		public string InvoiceMain { get; set; }
		public string InvoiceSub { get; set; }
		public string InvoiceStatus { get; set; }
		public string InvoiceAmount { get; set; }
	}
}
