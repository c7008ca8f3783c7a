/*
 * Plain data holder for one product card: its text values are strings, with two visibility flags
 * and a colour, and none of its properties raise change notifications.
 */
using Xamarin.Forms;

namespace mivanor.Class
{
	/// <summary>
	/// One product card of a category.
	/// </summary>
	public class ProductCol
	{
		public ImageSource Image { get; set; }
		public string ProductCode { get; set; }
		public string ProductName { get; set; }
		public string ProductCurrency { get; set; }
		public string ProductPrice { get; set; }
		public string ProductUom { get; set; }
		public bool IsSlashVisible { get; set; }
		public bool IsUomVisible { get; set; }
		public Color TextColor { get; set; }
	}
}
