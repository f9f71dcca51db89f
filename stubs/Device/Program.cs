// Stands in for the video-wall device, which is not here. It answers the status query
// 7A C1 5F 04 04 00 08 with 21 bytes: the query in bytes 0 to 6, its MAC in bytes 13 to 18 and
// zeros elsewhere; it answers nothing else. It serves TCP port 9760 of the given address and,
// when a path is given, the serial link there.
// Usage: mono Device.exe 02:14:0C:0A:0B:07 10.231.4.7 [/path/to/serial]
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Device
{
    static class Program
    {
        static readonly byte[] Query = { 0x7a, 0xc1, 0x5f, 0x04, 0x04, 0x00, 0x08 };
        static readonly byte[] Reply = new byte[21];

        static void Main(string[] args)
        {
            Array.Copy(Query, Reply, Query.Length);
            string[] mac = args[0].Split(':');
            for (int i = 0; i < 6; i++)
            {
                Reply[13 + i] = Convert.ToByte(mac[i], 16);
            }
            if (args.Length > 2)
            {
                FileStream serial = new FileStream(args[2], FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
                new Thread(() => Serve(serial)).Start();
            }
            TcpListener listener = new TcpListener(IPAddress.Parse(args[1]), 9760);
            listener.Start();
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => { using (client) Serve(client.GetStream()); }).Start();
            }
        }

        /// <summary>
        /// Reads until the link closes or breaks, answering each complete query.
        /// </summary>
        static void Serve(Stream link)
        {
            int matched = 0;
            int b;
            try
            {
                while ((b = link.ReadByte()) >= 0)
                {
                    // The query's first byte appears nowhere else in it, so a mismatch restarts there.
                    matched = b == Query[matched] ? matched + 1 : (b == Query[0] ? 1 : 0);
                    if (matched == Query.Length)
                    {
                        link.Write(Reply, 0, Reply.Length);
                        link.Flush();
                        matched = 0;
                    }
                }
            }
            catch (IOException)
            {
            }
        }
    }
}
