using Xamarin.Forms;

namespace mivanor.Class
{
	/// <summary>
	/// One product category: its name, its picture as Base64 text, and the picture ready to show.
	/// </summary>
	public class HomeCategoryCol
	{
		public string Category { get; set; }
		public string CatImage { get; set; }
		public ImageSource Image { get; set; }
	}
}
