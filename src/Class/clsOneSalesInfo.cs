/*
 * Plain shape for a deserialized JSON reply: every scalar field is a string, and the three lists
 * hold licence, company and payment-key entries. A list that is absent from the JSON stays null,
 * since no property is initialised.
 */
using System.Collections.Generic;

namespace mivanor.Class
{
	/// <summary>
	/// The JSON reply of custGetOneSalesInfo (the subscription check).
	/// </summary>
	public class clsOneSalesInfo
	{
		public string accStatus { get; set; }
		public string txnMsg { get; set; }
		public string csWhatsapp { get; set; }
		public string csCareline { get; set; }
		public string msHp1 { get; set; }
		public string msHp2 { get; set; }
		public string msHp1Name { get; set; }
		public string msHp2Name { get; set; }
		public string msEmail { get; set; }
		public string mercInfo1 { get; set; }
		public string mercInfo2 { get; set; }
		public string mercInfo3 { get; set; }
		public string mercInfo4 { get; set; }
		public string mercInfo5 { get; set; }
		public string mercInfo6 { get; set; }
		public List<clsLicInfo> licInfo { get; set; }
		public List<clsCompInfo> compInfo { get; set; }
		public List<clsG1MkeyEacc> g1MkeyEacc { get; set; }
	}
}
