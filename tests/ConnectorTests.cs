/*
 * Each link is checked to report a failure as false instead of an exception, and a read from a
 * peer that sends nothing is checked to return 0 once the one-second read time-out passes.
 */
using System.Net;
using System.Net.Sockets;
using ConnectorTool;
using Xunit;

namespace VW1404C.Tests
{
    /// <summary>
    /// The links' error paths, on which the dialog's failure messages rest.
    /// </summary>
    public class ConnectorTests
    {
        [Fact]
        public void SerialFailsOnMissingPortAndReadsShortFromSilentPeer()
        {
            SerialConnector serial = new SerialConnector();
            serial.PortName = "/dev/ttyUSB_missing";
            Assert.False(serial.OpenPort(115200));
            // The device stand-in on /dev/ttyUSB9 answers only its query.
            serial.PortName = "/dev/ttyUSB9";
            Assert.True(serial.OpenPort(115200));
            Assert.Equal(0, serial.ReadData(new byte[21], 0, 21));
        }

        [Fact]
        public void NetFailsWhereNothingListensAndReadsShortFromSilentPeer()
        {
            // Port 0 lets the system pick a free port, which is then read back from LocalEndpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Netconnector net = new Netconnector();
            Assert.True(net.NetConnect(IPAddress.Loopback, port));
            Assert.Equal(0, net.ReadData(new byte[9], 0, 9));
            listener.Stop();
            // After Stop nothing accepts on that port, so Connect throws SocketException and
            // NetConnect returns false.
            Assert.False(net.NetConnect(IPAddress.Loopback, port));
        }
    }
}
