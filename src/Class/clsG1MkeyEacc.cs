namespace mivanor.Class
{
	/// <summary>
	/// A payment key entry of the subscription reply (g1MkeyEacc); one of the three is set.
	/// </summary>
	public class clsG1MkeyEacc
	{
		public string key { get; set; }
		public string ccKey { get; set; }
		public string ccInfo { get; set; }
	}
}
