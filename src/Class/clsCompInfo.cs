namespace mivanor.Class
{
	/// <summary>
	/// A company entry of the subscription reply (compInfo).
	/// </summary>
	public class clsCompInfo
	{
		public string gId { get; set; }
		public string name { get; set; }
		public string regNo { get; set; }
	}
}
