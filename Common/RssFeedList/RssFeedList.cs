using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace RssFeedList
{
    public delegate void OnRssItemSelect(object sender, EventArgs e);

    /// <summary>
    /// The channel of an RSS feed, by its title.
    /// </summary>
    public class RssChannel
    {
        public string Title { get; set; }
    }

    /// <summary>
    /// One item of an RSS feed; shown in the list by its title.
    /// </summary>
    public class RssItem
    {
        public string Title { get; set; }
        public string Link { get; set; }
        public string Description { get; set; }
        public DateTime PubDate { get; set; }

        public override string ToString()
        {
            return Title;
        }
    }

    /// <summary>
    /// A list of the items of an RSS feed. Setting URL (a web address or a file on this machine)
    /// reads the feed in the background, fills the list and raises onReceivedFeedData; ConnectRss
    /// shows a feed read before. Selecting an item sets selectedDescription and selectedDate and
    /// raises OnSelectRssItem; TriggerSelected opens the selected item's link in the browser.
    /// </summary>
    public class RssFeedList : ListBox
    {
        public delegate void OnReceivedFeedData();

        public event OnRssItemSelect OnSelectRssItem;
        public event OnReceivedFeedData onReceivedFeedData;

        private string url;

        public string selectedDescription = "";
        public DateTime selectedDate;
        private string selectedLink = "";

        public RssFeedList()
        {
            IntegralHeight = false;
        }

        public RssChannel Channel { get; private set; }
        public List<RssItem> Feed { get; private set; }

        public string URL
        {
            get { return url; }
            set
            {
                url = value;
                string source = value;
                // The list is filled on the thread that set the URL (the window's), where there is one.
                SynchronizationContext context = SynchronizationContext.Current;
                Thread reader = new Thread(delegate() { Read(source, context); });
                reader.IsBackground = true;
                reader.Name = "RSS feed";
                reader.Start();
            }
        }

        private void Read(string source, SynchronizationContext context)
        {
            RssChannel channel;
            List<RssItem> items;
            try
            {
                items = Parse(Fetch(source), out channel);
            }
            catch (Exception ex)
            {
                if (ex is WebException || ex is IOException || ex is XmlException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException || ex is FormatException)
                {
                    // No feed to show: the list stays empty.
                    return;
                }
                throw;
            }
            MethodInvoker show = delegate
            {
                ConnectRss(items, channel);
                if (onReceivedFeedData != null)
                {
                    onReceivedFeedData();
                }
            };
            if (context != null)
            {
                context.Post(delegate { if (!IsDisposed) show(); }, null);
            }
            else
            {
                show();
            }
        }

        /// <summary>
        /// The text at source: a file of this machine, or else a web address.
        /// </summary>
        internal static string Fetch(string source)
        {
            if (File.Exists(source))
            {
                return File.ReadAllText(source);
            }
            using (WebClient client = new WebClient())
            {
                client.Encoding = System.Text.Encoding.UTF8;
                return client.DownloadString(source);
            }
        }

        /// <summary>
        /// Reads an RSS document (2.0, or 1.0 whose items stand beside the channel): its channel
        /// and its items in document order.
        /// </summary>
        internal static List<RssItem> Parse(string xml, out RssChannel channel)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            channel = new RssChannel();
            XmlNodeList channels = doc.GetElementsByTagName("*");
            foreach (XmlNode node in channels)
            {
                if (node.LocalName == "channel")
                {
                    channel.Title = Child(node, "title");
                    break;
                }
            }
            List<RssItem> items = new List<RssItem>();
            foreach (XmlNode node in doc.GetElementsByTagName("*"))
            {
                if (node.LocalName != "item")
                {
                    continue;
                }
                RssItem item = new RssItem();
                item.Title = Child(node, "title");
                item.Link = Child(node, "link");
                item.Description = Child(node, "description");
                string date = Child(node, "pubDate");
                if (date.Length == 0)
                {
                    date = Child(node, "date");
                }
                item.PubDate = ParseDate(date);
                items.Add(item);
            }
            return items;
        }

        private static string Child(XmlNode node, string localName)
        {
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element && child.LocalName == localName)
                {
                    return child.InnerText.Trim();
                }
            }
            return "";
        }

        private static readonly Dictionary<string, string> zones = new Dictionary<string, string>
        {
            { "GMT", "+00:00" }, { "UT", "+00:00" }, { "UTC", "+00:00" }, { "Z", "+00:00" },
            { "EST", "-05:00" }, { "EDT", "-04:00" }, { "CST", "-06:00" }, { "CDT", "-05:00" },
            { "MST", "-07:00" }, { "MDT", "-06:00" }, { "PST", "-08:00" }, { "PDT", "-07:00" },
            { "CET", "+01:00" }, { "CEST", "+02:00" },
        };

        /// <summary>
        /// An RFC 822 date ("Mon, 13 Dec 2026 10:00:00 +0100", "... GMT") or an ISO 8601 one, as
        /// local time; DateTime.MinValue when there is none.
        /// </summary>
        internal static DateTime ParseDate(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return DateTime.MinValue;
            }
            Match m = Regex.Match(text.Trim(), @"^(?:[A-Za-z]{3},\s*)?(\d{1,2}\s+[A-Za-z]{3}\s+\d{2,4}\s+\d{1,2}:\d{2}(?::\d{2})?)\s*([+-]\d{4}|[A-Za-z]+)?$");
            if (m.Success)
            {
                string zone = m.Groups[2].Value;
                string offset;
                if (zone.Length == 5 && (zone[0] == '+' || zone[0] == '-'))
                {
                    offset = zone.Substring(0, 3) + ":" + zone.Substring(3);
                }
                else if (!zones.TryGetValue(zone.ToUpperInvariant(), out offset))
                {
                    offset = "+00:00";
                }
                string[] formats = { "d MMM yyyy H:mm:ss zzz", "d MMM yyyy H:mm zzz", "d MMM yy H:mm:ss zzz", "d MMM yy H:mm zzz" };
                DateTimeOffset when;
                string stamp = Regex.Replace(m.Groups[1].Value, @"\s+", " ") + " " + offset;
                if (DateTimeOffset.TryParseExact(stamp, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out when))
                {
                    return when.LocalDateTime;
                }
            }
            DateTimeOffset iso;
            if (DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out iso))
            {
                return iso.LocalDateTime;
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Shows feed, a feed read before, with its channel.
        /// </summary>
        public void ConnectRss(List<RssItem> feed, RssChannel channel)
        {
            Feed = feed;
            Channel = channel;
            BeginUpdate();
            Items.Clear();
            if (feed != null)
            {
                foreach (RssItem item in feed)
                {
                    Items.Add(item);
                }
            }
            EndUpdate();
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            RssItem item = SelectedItem as RssItem;
            if (item == null)
            {
                return;
            }
            selectedDescription = item.Description;
            selectedDate = item.PubDate;
            selectedLink = item.Link;
            if (OnSelectRssItem != null)
            {
                OnSelectRssItem(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Opens the link of the selected item in the browser.
        /// </summary>
        public void TriggerSelected()
        {
            if (string.IsNullOrEmpty(selectedLink))
            {
                return;
            }
            try
            {
                // The link goes to the browser as its argument, as the manual page goes: Mono hands a
                // web address given as the file name to no browser. Off Windows the browser is
                // xdg-open, found on the PATH.
                Process.Start(Environment.OSVersion.Platform == PlatformID.Win32NT
                    ? new ProcessStartInfo(selectedLink) { UseShellExecute = true }
                    : new ProcessStartInfo("xdg-open", "\"" + selectedLink + "\"") { UseShellExecute = false });
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // No browser on this machine.
            }
        }
    }
}
