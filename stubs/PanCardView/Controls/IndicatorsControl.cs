// Stand-in for the PanCardView library's IndicatorsControl as this app's XAML uses it: the
// carousel's position dots, which fade after ToFadeDuration milliseconds. It shows no text.
using Xamarin.Forms;

namespace PanCardView.Controls
{
    public class IndicatorsControl : View
    {
        public static readonly BindableProperty ToFadeDurationProperty =
            BindableProperty.Create(nameof(ToFadeDuration), typeof(int), typeof(IndicatorsControl), 0);

        public int ToFadeDuration
        {
            get => (int)GetValue(ToFadeDurationProperty);
            set => SetValue(ToFadeDurationProperty, value);
        }
    }
}
