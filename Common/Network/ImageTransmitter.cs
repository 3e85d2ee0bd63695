using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Common.Network
{
    /// <summary>
    /// Streams images to a network endpoint over TCP. Each message is a 4-byte length and a body:
    /// "I", the image's tag, a newline and the image as PNG; or "K", the tag of a stream that ends.
    /// </summary>
    public class ImageTransmitter
    {
        private readonly NetworkEndPoint endpoint;
        private TcpClient client;
        private NetworkStream stream;

        public ImageTransmitter(NetworkEndPoint endpoint)
        {
            this.endpoint = endpoint;
        }

        public bool Connected
        {
            get { return client != null && client.Connected; }
        }

        /// <summary>
        /// Opens the connection; a refused one leaves the transmitter unconnected.
        /// </summary>
        public void Connect()
        {
            Close();
            try
            {
                client = new TcpClient();
                client.Connect(endpoint.Address, endpoint.Port);
                stream = client.GetStream();
            }
            catch (SocketException)
            {
                Close();
            }
        }

        /// <summary>
        /// Sends the image with its Tag; nothing is sent while unconnected.
        /// </summary>
        public void Send(Image image)
        {
            if (!Connected)
                return;
            using (MemoryStream ms = new MemoryStream())
            {
                byte[] head = Encoding.UTF8.GetBytes("I" + Convert.ToString(image.Tag) + "\n");
                ms.Write(head, 0, head.Length);
                image.Save(ms, ImageFormat.Png);
                Write(ms.ToArray());
            }
        }

        /// <summary>
        /// Tells the endpoint that the stream with this id ends.
        /// </summary>
        public void Kill(string id)
        {
            if (Connected)
                Write(Encoding.UTF8.GetBytes("K" + id));
        }

        private void Write(byte[] body)
        {
            try
            {
                stream.Write(BitConverter.GetBytes(body.Length), 0, 4);
                stream.Write(body, 0, body.Length);
            }
            catch (IOException)
            {
                Close();
            }
        }

        public void Close()
        {
            if (client != null)
                client.Close();
            client = null;
            stream = null;
        }
    }
}
