// Stand-in for the phone's screen and storage as the library stand-ins in this folder use them:
// what a library would show or do on the device (a toast, an alert, a dialled number, a shared
// message, an opened URI, clipboard text) is recorded here, where the host stand-in
// (stubs/FormsHost) shows it and answers it.
using System;
using System.Collections.Generic;

namespace StandIn
{
    /// <summary>An alert a library shows; the host answers it with one of its buttons.</summary>
    public class DeviceAlert
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public List<string> Buttons { get; } = new List<string>();
        /// <summary>Runs the button's action and closes the alert.</summary>
        public Action<string> Answer { get; set; }
    }

    public static class Device
    {
        static readonly object gate = new object();

        /// <summary>One line for each thing shown or done: "toast: ...", "dial: ...", "share: ...", "open: ...", "clipboard: ...".</summary>
        public static List<string> Lines { get; } = new List<string>();
        public static event Action<string> LineAdded;

        /// <summary>Alerts now open, oldest first.</summary>
        public static List<DeviceAlert> Alerts { get; } = new List<DeviceAlert>();

        /// <summary>Network state that Plugin.Connectivity answers from; the host's `net on|off` sets it.</summary>
        public static bool NetworkOn { get; set; } = true;

        /// <summary>The device's data folder: the user's documents folder, where HOME points.</summary>
        public static string DataFolder => Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        public static void Add(string line)
        {
            lock (gate) Lines.Add(line);
            LineAdded?.Invoke(line);
        }

        public static void Open(DeviceAlert alert)
        {
            lock (gate) Alerts.Add(alert);
        }

        public static void Close(DeviceAlert alert)
        {
            lock (gate) Alerts.Remove(alert);
        }
    }
}
