// A stand-in for the client of the central multiplayer lobby server (its listing, keep-alive,
// user count, certification and rating), because that server is a server of others which can't
// be had here. It calls no address: the game is listed nowhere, certification always refuses
// (notifyUncertified is raised on Connect), and the user count is kept only here.
using System;
using System.Threading;

namespace Common.Multiplayer
{
    public class ServerCentral : IDisposable
    {
        public delegate void OnNotifyUncertified();
        public delegate void OnNotifyRating(int rating, int logins, int upVotes, int downVotes);

        public event OnNotifyUncertified notifyUncertified;
        public event OnNotifyRating notifyRating;

        private int userCount;

        public ServerCentral(string serverCode, string username, string servername, string appName, bool hasPassword,
            int maxClients, string centralServerURL, string language)
        {
        }

        public int UserCount
        {
            get { return userCount; }
        }

        /// <summary>Lists the game uncertified.</summary>
        public void Connect()
        {
            if (notifyUncertified != null)
                notifyUncertified();
        }

        /// <summary>Asks to list the game certified; the stand-in refuses.</summary>
        public void Connect(string guid, string passwordHash)
        {
            Connect();
        }

        public void KeepAlive()
        {
        }

        public void IncrementUserCount()
        {
            Interlocked.Increment(ref userCount);
        }

        public void DecrementUserCount()
        {
            Interlocked.Decrement(ref userCount);
        }

        /// <summary>Removes the listing; done at once.</summary>
        public IAsyncResult Kill()
        {
            return new Done();
        }

        public void Dispose()
        {
        }

        private class Done : IAsyncResult
        {
            private readonly ManualResetEvent handle = new ManualResetEvent(true);
            public object AsyncState { get { return null; } }
            public WaitHandle AsyncWaitHandle { get { return handle; } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }
    }
}
