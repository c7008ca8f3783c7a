namespace mivanor.Class
{
	/// <summary>
	/// The delivery details JSON that the delivery address page writes.
	/// </summary>
	public class clsDeliveryInfo
	{
		public string recipient { get; set; }
		public string email { get; set; }
		public string phone { get; set; }
		public string addLine1 { get; set; }
		public string addLine2 { get; set; }
		public string addLine3 { get; set; }
		public string addLine4 { get; set; }
	}
}
