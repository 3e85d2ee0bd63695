/*
 * Carries the text of one message that NetworkManager.WriteLog raises through its Log event.
 */
namespace Common.Network
{
    public class LogEventArgs : System.EventArgs
    {
        public string Message { get; private set; }

        public LogEventArgs(string message)
        {
            Message = message;
        }
    }
}
