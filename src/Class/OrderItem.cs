using Xamarin.Forms;

namespace mivanor.Class
{
	/// <summary>
	/// One row of the order list.
	/// </summary>
	public class OrderItem
	{
		public ImageSource OrderImageSource { get; set; }
		public string OrderMain { get; set; }
		public string OrderSub { get; set; }
		public string OrderStatus { get; set; }
		public string OrderAmount { get; set; }
	}
}
