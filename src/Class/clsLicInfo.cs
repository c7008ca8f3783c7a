namespace mivanor.Class
{
	/// <summary>
	/// A licence entry of the subscription reply (licInfo).
	/// </summary>
	public class clsLicInfo
	{
		public string name { get; set; }
		public string status { get; set; }
		public string urlIos { get; set; }
		public string urlAnd { get; set; }
		public string urlPhoto { get; set; }
		public string urlMsg { get; set; }
	}
}
