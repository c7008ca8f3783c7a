using Newtonsoft.Json;
using Xamarin.Forms;

namespace mivanor.Class
{
	/// <summary>
	/// An advert of the custGetMercProductNews reply; image is made here from photo, not read
	/// from the reply.
	/// </summary>
	public class clsG1AdvItem
	{
		public string code { get; set; }
		public string name { get; set; }
		public string desc { get; set; }
		public string category { get; set; }
		public string key { get; set; }
		public string photo { get; set; }
		[JsonIgnore]
		public ImageSource image { get; set; }
	}
}
