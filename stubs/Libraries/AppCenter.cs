// Stand-in for Microsoft.AppCenter (with .Analytics, .Crashes and .Push) as this app calls it:
// the install id is kept in a file in the device's data folder, and pushes arrive through
// Push.Deliver, which the host stand-in calls when a push comes in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        // True once Start has run in this app process.
        public static bool Configured => configured;

        static bool configured;

        public static void Start(string appSecret, params Type[] services)
        {
            configured = true;
        }

        public static Task<Guid?> GetInstallIdAsync()
        {
            string path = Path.Combine(StandIn.Device.DataFolder, ".appcenter-installid");
            if (File.Exists(path) && Guid.TryParse(File.ReadAllText(path).Trim(), out Guid id))
                return Task.FromResult<Guid?>(id);

            id = Guid.NewGuid();
            Directory.CreateDirectory(StandIn.Device.DataFolder);
            File.WriteAllText(path, id.ToString());
            return Task.FromResult<Guid?>(id);
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        // Reports go to the AppCenter service, which is not here.
        public static void TrackError(Exception exception)
        {
        }
    }
}

namespace Microsoft.AppCenter.Push
{
    public class PushNotificationReceivedEventArgs : EventArgs
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public IDictionary<string, string> CustomData { get; set; }
    }

    public static class Push
    {
        public static event EventHandler<PushNotificationReceivedEventArgs> PushNotificationReceived;

        public static Task<bool> IsEnabledAsync()
        {
            return Task.FromResult(true);
        }

        /// <summary>A push arrives on the device (called by the host stand-in).</summary>
        public static void Deliver(string title, string message, IDictionary<string, string> customData)
        {
            PushNotificationReceived?.Invoke(null, new PushNotificationReceivedEventArgs
            {
                Title = title,
                Message = message,
                CustomData = customData ?? new Dictionary<string, string>()
            });
        }
    }
}
