using System;
using System.Net;

namespace Common.Helpers
{
    public delegate void Complete();

    /// <summary>
    /// Asks a web address for the latest version number of the program (the answer is the
    /// version text, e.g. "2.1.0") and raises complete when the answer has arrived.
    /// </summary>
    public class GetVersion : IDisposable
    {
        private readonly string url;
        private WebClient client;

        public event Complete complete;

        public GetVersion()
        {
        }

        public GetVersion(string url)
        {
            this.url = url;
        }

        /// <summary>The version text the address answered; null until then or after a failure.</summary>
        public string Version { get; private set; }

        public void Begin()
        {
            client = new WebClient();
            client.DownloadStringCompleted += (sender, e) =>
            {
                if (e.Cancelled || e.Error != null) return;
                Version = e.Result.Trim();
                if (complete != null) complete();
            };
            client.DownloadStringAsync(new Uri(url));
        }

        public void Dispose()
        {
            if (client == null) return;
            client.CancelAsync();
            client.Dispose();
            client = null;
        }
    }
}
