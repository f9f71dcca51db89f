using System.IO;
using System.Net;
using System.Net.Sockets;

namespace ConnectorTool
{
    /// <summary>
    /// The device's Ethernet link, a TCP connection.
    /// </summary>
    public class Netconnector
    {
        private TcpClient client;
        private NetworkStream stream;

        /// <summary>
        /// Connects to address:port, dropping the link made before; false when nothing accepts.
        /// </summary>
        public bool NetConnect(IPAddress address, int port)
        {
            if (client != null)
            {
                client.Close();
            }
            client = new TcpClient();
            try
            {
                client.Connect(address, port);
            }
            catch (SocketException)
            {
                return false;
            }
            stream = client.GetStream();
            stream.ReadTimeout = 1000;
            return true;
        }

        public void SendData(byte[] buf, int offset, int count)
        {
            stream.Write(buf, offset, count);
        }

        /// <summary>
        /// Puts up to count bytes at offset, waiting for them until a read time-out, and returns
        /// how many came.
        /// </summary>
        public int ReadData(byte[] buf, int offset, int count)
        {
            int size = 0;
            try
            {
                int n;
                while (size < count && (n = stream.Read(buf, offset + size, count - size)) > 0)
                {
                    size += n;
                }
            }
            catch (IOException)
            {
            }
            return size;
        }
    }
}
