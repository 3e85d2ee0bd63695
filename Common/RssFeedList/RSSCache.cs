using System;
using System.Collections.Generic;
using global::RssFeedList;

namespace Common.RssFeedList
{
    /// <summary>
    /// Keeps the feed the start screen read once, so that it isn't read again each time the
    /// screen opens.
    /// </summary>
    public class RSSCache
    {
        private readonly object sync = new object();
        private List<RssItem> feed;
        private RssChannel channel;

        public bool IsCached
        {
            get { lock (sync) { return feed != null; } }
        }

        public List<RssItem> Feed
        {
            get { lock (sync) { return feed; } }
        }

        public RssChannel Channel
        {
            get { lock (sync) { return channel; } }
        }

        public void Cache(RssChannel channel, List<RssItem> feed)
        {
            lock (sync)
            {
                this.channel = channel;
                this.feed = feed;
            }
        }

        /// <summary>Forgets the kept feed, so that the next start screen reads it again.</summary>
        public void Reset()
        {
            lock (sync)
            {
                channel = null;
                feed = null;
            }
        }
    }
}
