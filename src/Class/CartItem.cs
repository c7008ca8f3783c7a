using Xamarin.Forms;

namespace mivanor.Class
{
	/// <summary>
	/// One cart row as the cart list shows it; the values are the text of the sales.db columns.
	/// </summary>
	public class CartItem
	{
		public string CartCode { get; set; }
		public ImageSource CartImageSource { get; set; }
		/// <summary>Base64 JSON of photo id to quantity, as stored in ref3.</summary>
		public string CartPhotoLstJson { get; set; }
		public string CartPhotoLstDisplay { get; set; }
		public string CartName { get; set; }
		public string CartQty { get; set; }
		public string CartUOM { get; set; }
		public string CartUPrice { get; set; }
		public string CartSubTotal { get; set; }
		public string CartRef2 { get; set; }
	}
}
