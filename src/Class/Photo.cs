/*
 * Holds one photo's bindable data: the image kept both as a string and as an ImageSource, plus
 * paper size, type and an ordered value.
 */
using Xamarin.Forms;
using System.ComponentModel;

namespace mivanor.Class
{
	public class Photo : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public string id { get; set; }
		public string strImage { get; set; }
		public ImageSource Image { get; set; }
		public string strPaperSize { get; set; }
		public string  strPaperType { get; set; }
		public int ordered { get; set; }
	}
}
