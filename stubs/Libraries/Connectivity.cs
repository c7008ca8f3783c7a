// Stand-in for Plugin.Connectivity as this app calls it: the device's network state.
namespace Plugin.Connectivity
{
    public class CrossConnectivity
    {
        public static CrossConnectivity Current { get; } = new CrossConnectivity();

        public bool IsConnected => StandIn.Device.NetworkOn;
    }
}
