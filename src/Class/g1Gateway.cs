namespace mivanor.Class
{
	/// <summary>
	/// The card payment the confirmation page sets up and the payment page sends to the gateway.
	/// </summary>
	public static class g1Gateway
	{
		public static string strTxnType { get; set; }
		public static string strTxnAmount { get; set; }
		public static string strTxnOrderRef { get; set; }
		public static string strTxnOrderDesc { get; set; }
		public static string strTxnName { get; set; }
		public static string strTxnEmail { get; set; }
		public static string strTxnPhone { get; set; }
	}
}
