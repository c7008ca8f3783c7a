// Stand-in for Plugin.Toast as this app calls it: a toast is one line on the device screen.
namespace Plugin.Toast.Abstractions
{
    public enum ToastLength
    {
        Short,
        Long
    }
}

namespace Plugin.Toast
{
    using Plugin.Toast.Abstractions;

    public class CrossToastPopUp
    {
        public static CrossToastPopUp Current { get; } = new CrossToastPopUp();

        public void ShowToastMessage(string message, ToastLength length = ToastLength.Short)
        {
            StandIn.Device.Add("toast: " + message);
        }
    }
}
