// Stand-in for Plugin.Share as this app calls it: a shared message is one line on the device
// screen, "share: " and its non-empty title, text and URL.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.Share.Abstractions
{
    public class ShareMessage
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public string Url { get; set; }
    }

    public class ShareOptions
    {
    }
}

namespace Plugin.Share
{
    using Plugin.Share.Abstractions;

    public class CrossShare
    {
        public static CrossShare Current { get; } = new CrossShare();

        public Task<bool> Share(ShareMessage message, ShareOptions options = null)
        {
            var parts = new List<string>();
            foreach (string part in new[] { message.Title, message.Text, message.Url })
            {
                if (!string.IsNullOrEmpty(part))
                    parts.Add(part);
            }
            StandIn.Device.Add("share: " + string.Join(" ", parts));
            return Task.FromResult(true);
        }
    }
}
