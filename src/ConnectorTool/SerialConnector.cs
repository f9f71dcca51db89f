using System;
using System.IO.Ports;

namespace ConnectorTool
{
    /// <summary>
    /// The device's USB serial link.
    /// </summary>
    public class SerialConnector
    {
        private SerialPort port;

        public string PortName { get; set; }

        /// <summary>
        /// Opens PortName at baudRate, closing the port opened before; false when it can't be opened.
        /// </summary>
        public bool OpenPort(int baudRate)
        {
            if (port != null)
            {
                port.Close();
            }
            try
            {
                port = new SerialPort(PortName, baudRate);
                port.ReadTimeout = 1000;
                port.Open();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Drops input already buffered.
        /// </summary>
        public void ClearReadBuf()
        {
            port.DiscardInBuffer();
        }

        public void SendData(byte[] buf, int offset, int count)
        {
            port.Write(buf, offset, count);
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
                while (size < count)
                {
                    size += port.Read(buf, offset + size, count - size);
                }
            }
            catch (TimeoutException)
            {
            }
            return size;
        }
    }
}
