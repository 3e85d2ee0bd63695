/*
 * Checks the feed list control that reads an RSS file, reports it through onReceivedFeedData, and
 * shows a feed again from a cache. The first fact catches the callback the control posts to the
 * current synchronization context and runs it itself, so the list is filled on the test thread at
 * a known moment. The second pumps messages for a short while and expects nothing from a broken
 * feed. The thread's previous context is put back at the end.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Common.RssFeedList;
using Xunit;

namespace Signals.Tests
{
    public class RssFeedListTests
    {
        private const string Feed =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
            "<rss version=\"2.0\"><channel><title>News</title><link>http://localhost/</link><description>d</description>\n" +
            "<item><title>Update 2.1</title><link>http://localhost/2.1</link><description>New timetable.</description>" +
            "<pubDate>Sun, 13 Dec 2026 10:00:00 +0100</pubDate></item>\n" +
            "<item><title>Maintenance</title><link>http://localhost/m</link><description>Server down.</description>" +
            "<pubDate>Sat, 12 Dec 2026 08:30:00 GMT</pubDate></item>\n" +
            "</channel></rss>";

        // As the start screen does: a feed read from its URL (here a file), kept in the cache,
        // shown again from the cache, and an item selected.
        [Fact]
        public void FeedFromLocalFileIsReadCachedAndSelectable()
        {
            // A local file path serves as the URL, so no network is needed.
            string path = Path.GetTempFileName();
            File.WriteAllText(path, Feed);
            // Kept to put back in finally, since the test replaces the thread's context.
            SynchronizationContext before = SynchronizationContext.Current;
            try
            {
                RSSCache cache = new RSSCache();
                using (RssFeedList.RssFeedList fl = new RssFeedList.RssFeedList())
                {
                    // The start screen sets the URL on its window's thread; the list is filled there.
                    // (Set after the control is made, which installs a context of its own.)
                    WindowThread window = new WindowThread();
                    SynchronizationContext.SetSynchronizationContext(window);
                    bool received = false;
                    fl.onReceivedFeedData += delegate
                    {
                        cache.Cache(fl.Channel, fl.Feed);
                        received = true;
                    };
                    // Setting the URL starts the read; the list is filled by a callback posted to
                    // the window context, not inline.
                    fl.URL = path;
                    SendOrPostCallback fill;
                    // Waits up to 10 seconds for the posted fill, then runs it here, which raises
                    // onReceivedFeedData and caches the data.
                    Assert.True(window.Posted.TryTake(out fill, 10000));
                    fill(null);
                    Assert.True(received);
                }

                // The cache outlives the first control, which is already disposed here.
                Assert.True(cache.IsCached);
                Assert.Equal("News", cache.Channel.Title);
                Assert.Equal(2, cache.Feed.Count);

                using (RssFeedList.RssFeedList shown = new RssFeedList.RssFeedList())
                {
                    // Connecting from the cache shows the feed without reading the file again.
                    shown.ConnectRss(cache.Feed, cache.Channel);
                    bool selected = false;
                    shown.OnSelectRssItem += delegate { selected = true; };
                    // Selecting index 0 raises OnSelectRssItem and fills the selected description
                    // and date.
                    shown.SelectedIndex = 0;

                    Assert.True(selected);
                    Assert.Equal("New timetable.", shown.selectedDescription);
                    // The publication time carries a +0100 offset: 10:00 at +01:00 is 09:00 UTC,
                    // which is then compared in the machine's local zone.
                    Assert.Equal(new DateTimeOffset(2026, 12, 13, 9, 0, 0, TimeSpan.Zero).LocalDateTime, shown.selectedDate);
                    // Items show their titles, in the order of the file.
                    Assert.Equal("Maintenance", shown.Items[1].ToString());
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(before);
                File.Delete(path);
            }
        }

        [Fact]
        public void UnreadableFeedLeavesTheListEmpty()
        {
            string path = Path.GetTempFileName();
            // An RSS start with no closing tags, which cannot be parsed.
            File.WriteAllText(path, "<rss><channel>");
            try
            {
                using (RssFeedList.RssFeedList fl = new RssFeedList.RssFeedList())
                {
                    bool received = false;
                    fl.onReceivedFeedData += delegate { received = true; };
                    fl.URL = path;
                    // About half a second (50 × 10 ms) of pumping messages gives any posted fill a
                    // chance to run before the checks.
                    for (int i = 0; i < 50; i++)
                    {
                        Application.DoEvents();
                        Thread.Sleep(10);
                    }
                    Assert.False(received);
                    // A failed read leaves Feed null rather than an empty list.
                    Assert.Null(fl.Feed);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
