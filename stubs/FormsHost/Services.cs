// Stands in for the Android device and its Xamarin.Forms platform: the services the platform
// project registers with DependencyService on a phone: system styles, Application.Properties kept
// in a file of the data folder, and the app's own mivanor.Interface services (notifications are
// lines on the screen, the IMEI is a device id kept in the data folder, the screenshot is the
// text screen, another app opened is a line, cookies are the web views' cookies).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Threading.Tasks;
using mivanor.Interface;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsHost
{
    class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            resources[Device.Styles.TitleStyleKey] = LabelStyle(24);
            resources[Device.Styles.SubtitleStyleKey] = LabelStyle(16);
            resources[Device.Styles.BodyStyleKey] = LabelStyle(16);
            resources[Device.Styles.CaptionStyleKey] = LabelStyle(12);
            resources[Device.Styles.ListItemTextStyleKey] = LabelStyle(16);
            resources[Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14);
            return resources;
        }

        static Style LabelStyle(double size)
        {
            var style = new Style(typeof(Label));
            style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = size });
            return style;
        }
    }

    /// <summary>Application.Properties, kept in PropertyStore.forms in the data folder.</summary>
    class PropertiesStore : IDeserializer
    {
        static readonly object gate = new object();

        static string FilePath => Path.Combine(StandIn.Device.DataFolder, "PropertyStore.forms");

        /// <summary>
        /// Reads synchronously with a plain XML DataContractSerializer and returns an empty
        /// dictionary when the file is missing or unreadable. The Xamarin.Forms Android
        /// deserializer instead reads through a binary XML reader on a worker task and returns null
        /// in those cases.
        /// </summary>
        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            lock (gate)
            {
                IDictionary<string, object> properties = null;
                if (File.Exists(FilePath))
                {
                    try
                    {
                        using (var stream = File.OpenRead(FilePath))
                            properties = (IDictionary<string, object>)new DataContractSerializer(typeof(Dictionary<string, object>)).ReadObject(stream);
                    }
                    catch (Exception)
                    {
                        properties = null;
                    }
                }
                return Task.FromResult(properties ?? new Dictionary<string, object>());
            }
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            lock (gate)
            {
                Directory.CreateDirectory(StandIn.Device.DataFolder);
                var copy = new Dictionary<string, object>(properties);
                using (var stream = File.Create(FilePath))
                    new DataContractSerializer(typeof(Dictionary<string, object>)).WriteObject(stream, copy);
            }
            return Task.CompletedTask;
        }
    }

    class NotificationManager : INotificationManager
    {
        public void Initialize()
        {
        }

        public void ScheduleNotification(string title, string message, string data)
        {
            StandIn.Device.Add("notification: " + title + " | " + message + " | " + data);
        }
    }

    class ServiceImei : IServiceImei
    {
        static readonly object gate = new object();

        public string GetImei()
        {
            lock (gate)
            {
                string path = Path.Combine(StandIn.Device.DataFolder, ".device-id");
                if (File.Exists(path))
                {
                    string id = File.ReadAllText(path).Trim();
                    if (id.Length > 0)
                        return id;
                }
                var random = new Random();
                var sb = new StringBuilder("35");
                while (sb.Length < 15)
                    sb.Append(random.Next(10));
                Directory.CreateDirectory(StandIn.Device.DataFolder);
                File.WriteAllText(path, sb.ToString());
                return sb.ToString();
            }
        }
    }

    class ScreenshotService : IScreenshotService
    {
        public byte[] Capture()
        {
            string screen = Host.Current?.Screen() ?? "";
            StandIn.Device.Add("screenshot saved");
            return Encoding.UTF8.GetBytes(screen);
        }
    }

    class OpenApp : IOpenApp
    {
        public void OpenExternalApp(string packageName)
        {
            StandIn.Device.Add("open app: " + packageName);
        }
    }

    class ClearCookies : IClearCookies
    {
        public void Clear()
        {
            Host.Current?.ClearWebCookies();
        }
    }
}
