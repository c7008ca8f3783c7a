// Stand-in for Xamarin.Essentials as this app calls it (Launcher, Clipboard, SecureStorage): an
// opened URI and copied text are lines on the device screen; secure storage is a file in the
// device's data folder, one item a line: Base64 of the key, a space, Base64 of the value (UTF-8).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Every call finishes at once, and nothing reaches a real launcher, clipboard or keystore.
    /// </summary>
    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            StandIn.Device.Add("open: " + uri.OriginalString);
            return Task.CompletedTask;
        }
    }

    public static class Clipboard
    {
        static string text;

        public static bool HasText => !string.IsNullOrEmpty(text);

        public static Task SetTextAsync(string value)
        {
            text = value;
            StandIn.Device.Add("clipboard: " + value);
            return Task.CompletedTask;
        }

        public static Task<string> GetTextAsync()
        {
            return Task.FromResult(text);
        }
    }

    public static class SecureStorage
    {
        static readonly object gate = new object();

        static string FilePath => Path.Combine(StandIn.Device.DataFolder, ".securestorage");

        public static Task SetAsync(string key, string value)
        {
            lock (gate)
            {
                var items = Read();
                items[key] = value;
                var lines = new List<string>();
                foreach (var item in items)
                    lines.Add(ToBase64(item.Key) + " " + ToBase64(item.Value));
                Directory.CreateDirectory(StandIn.Device.DataFolder);
                File.WriteAllLines(FilePath, lines);
            }
            return Task.CompletedTask;
        }

        public static Task<string> GetAsync(string key)
        {
            lock (gate)
            {
                Read().TryGetValue(key, out string value);
                return Task.FromResult(value);
            }
        }

        static Dictionary<string, string> Read()
        {
            var items = new Dictionary<string, string>();
            if (!File.Exists(FilePath))
                return items;
            foreach (string line in File.ReadAllLines(FilePath))
            {
                string[] parts = line.Split(' ');
                if (parts.Length == 2)
                    items[FromBase64(parts[0])] = FromBase64(parts[1]);
            }
            return items;
        }

        static string ToBase64(string text)
        {
            // A null value is stored here as an empty string, whereas Xamarin.Essentials
            // SecureStorage.SetAsync throws ArgumentNullException for a null value.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text ?? ""));
        }

        static string FromBase64(string text)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(text));
        }
    }
}
