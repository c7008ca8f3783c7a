// Stands in for the Android device and its Xamarin.Forms platform: Device.PlatformServices as
// Xamarin.Forms.Platform.Android sets it on a phone (runtime platform "Android", the main thread,
// timers, the app's storage in the data folder, opening URIs), with animations switched off as in
// the phone's developer options, and the phone's screen size.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsHost
{
    public class AndroidPlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();

        static MainLoop Loop => Host.Current?.Loop;

        public bool IsInvokeRequired => Loop == null || !Loop.IsMainThread;

        /// <summary>
        /// In this stub the theme is always Light, whereas on a phone Xamarin.Forms follows the
        /// device's dark or light setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action)
        {
            // With the app gone, work still arriving for its main thread is dropped.
            Loop?.Post(action);
        }

        public Ticker CreateTicker() => new AnimationsOffTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => Md5(input);

        public string GetMD5Hash(string input) => Md5(input);

        static string Md5(string input)
        {
            using (var md5 = MD5.Create())
            {
                var sb = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(input)))
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        /// <summary>
        /// Every view measures as 100 by 20 units here, cut down by any finite constraint, whereas
        /// the Android platform measures the view's native control.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            double width = double.IsInfinity(widthConstraint) ? 100 : Math.Min(100, widthConstraint);
            double height = double.IsInfinity(heightConstraint) ? 20 : Math.Min(20, heightConstraint);
            return new SizeRequest(new Size(width, height));
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new DataFolderStore();

        /// <summary>
        /// Opening a URI only records it through StandIn.Device.Add in this stub, whereas on a
        /// phone it starts an activity that handles the URI.
        /// </summary>
        public void OpenUriAction(Uri uri) => StandIn.Device.Add("open: " + uri.OriginalString);

        public void QuitApplication() => Host.Current?.MarkQuit();

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Loop?.StartTimer(interval, callback);
        }
    }

    /// <summary>Animations switched off (the phone's animator duration scale 0): each animation
    /// ends at once with its final value.</summary>
    class AnimationsOffTicker : Ticker
    {
        public override bool SystemEnabled => false;

        protected override void EnableTimer()
        {
        }

        protected override void DisableTimer()
        {
        }
    }

    /// <summary>A phone screen: 1080 x 1920 pixels at 2.625 pixels a unit.</summary>
    class PhoneInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(1080 / ScalingFactor, 1920 / ScalingFactor);

        public override double ScalingFactor => 2.625;
    }

    /// <summary>The app's own storage: the device's data folder.</summary>
    class DataFolderStore : IIsolatedStorageFile
    {
        static string Full(string path)
        {
            Directory.CreateDirectory(StandIn.Device.DataFolder);
            return Path.Combine(StandIn.Device.DataFolder, path);
        }

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) =>
            Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }
}
