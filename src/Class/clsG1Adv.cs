using System.Collections.Generic;

namespace mivanor.Class
{
	/// <summary>
	/// The JSON reply of custGetMercProductNews.
	/// </summary>
	public class clsG1Adv
	{
		public string txnRes { get; set; }
		public List<clsG1AdvItem> txnType { get; set; }
	}
}
