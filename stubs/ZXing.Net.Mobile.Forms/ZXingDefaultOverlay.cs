// Stand-in for ZXing.Net.Mobile.Forms's ZXingDefaultOverlay as this app uses it: the texts above
// and below the viewfinder, and a flash button (shown when ShowFlashButton) that raises
// FlashButtonClicked.
using System;
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingDefaultOverlay : Grid
    {
        readonly Label top = new Label { VerticalOptions = LayoutOptions.Start, HorizontalTextAlignment = TextAlignment.Center };
        readonly Label bottom = new Label { VerticalOptions = LayoutOptions.End, HorizontalTextAlignment = TextAlignment.Center };
        readonly Button flash = new Button { Text = "Flash", VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.End };

        public event EventHandler FlashButtonClicked;

        public ZXingDefaultOverlay()
        {
            flash.Clicked += (sender, e) => FlashButtonClicked?.Invoke(this, e);
            Children.Add(top);
            Children.Add(bottom);
            Children.Add(flash);
        }

        public string TopText
        {
            get => top.Text;
            set => top.Text = value;
        }

        public string BottomText
        {
            get => bottom.Text;
            set => bottom.Text = value;
        }

        public bool ShowFlashButton
        {
            get => flash.IsVisible;
            set => flash.IsVisible = value;
        }
    }
}
