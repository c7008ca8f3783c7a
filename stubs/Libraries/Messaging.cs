// Stand-in for Plugin.Messaging as this app calls it: the phone dialer; a dialled number is one
// line on the device screen.
namespace Plugin.Messaging
{
    public class PhoneCallTask
    {
        public bool CanMakePhoneCall => true;

        public void MakePhoneCall(string number, string name = null)
        {
            StandIn.Device.Add("dial: " + number);
        }
    }

    public class CrossMessaging
    {
        public static CrossMessaging Current { get; } = new CrossMessaging();

        public PhoneCallTask PhoneDialer { get; } = new PhoneCallTask();
    }
}
