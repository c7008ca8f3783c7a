namespace mivanor.Class
{
	/// <summary>
	/// The JSON reply of mercEpayTransCtrl (pay and check).
	/// </summary>
	public class clsTransactionInfo
	{
		public string txnRes { get; set; }
		public string txnErr { get; set; }
		public string txnQr { get; set; }
		public string txnStatus { get; set; }
		public string txnCurr { get; set; }
		public string txnAmount { get; set; }
		public string txnId { get; set; }
		public string ordId { get; set; }
	}
}
