/*
 * Modal dialog that connects MainForm's device link over USB serial, a typed Ethernet address, or
 * an automatic LAN search. The radio buttons set connect_type, and the check-image button runs
 * Connect_Bn_Click, which opens the chosen MainForm connector, sends one fixed 7-byte request and
 * counts the reply bytes; a count of 21 marks the device on and closes the dialog. The search mode
 * pings all 255 hosts sharing the typed address's first three octets on worker threads that append
 * to Search_Result under a lock, then matches their ARP-resolved MACs against the one saved by an
 * earlier USB connect. Successful Ethernet connects save the address to connect_ip.txt for the
 * next dialog.
 */
using ConnectorTool;
using System;
using System.Data;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.IO.Ports;
using System.Runtime.InteropServices;

namespace VW1404C
{
    public class ReConnectForm : Form
    {
        private MainForm FormParent;
        private SerialConnector C_Port;
        private Netconnector EthernetCtl;

        public string[] Device_MAC_Effective;
        public string[] Device_IP_Effective;
        public int Device_MAC_Effective_Number;
        public string My_Target_MAC { get; set; }
        /// <summary>
        /// Read when the form is built; its first line, if any, fills the address box, replacing
        /// the designer default.
        /// </summary>
        private string[] connect_ip = System.IO.File.Exists("connect_ip.txt")
            ? System.IO.File.ReadAllLines("connect_ip.txt") : new string[0];

        public struct IP_Range
        {
            public int Start;
            public int End;
            public byte LAN1;
            public byte LAN2;
            public byte LAN3;
        }
        public string Search_Result = "";
        public int ProcessBarIndex = 0;
        private object locker = new object();
        byte[] m_IP = new byte[4];
        public bool DemoFlag = false;
        private bool RS232_Net = false;
        /// <summary>
        /// 1 = USB serial, 0 = typed Ethernet address, 2 = LAN search; starts at 1 to match the USB
        /// button checked by default.
        /// </summary>
        private int connect_type = 1;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.PictureBox Connect_Bn;
        private IPAddressControlLib.IPAddressControl IPAddress_Connect;
        private System.Windows.Forms.Label EthernetText;
        private System.Windows.Forms.ComboBox ComSel;
        private System.Windows.Forms.Label ComText;
        private System.Windows.Forms.RadioButton Net_Connect;
        private System.Windows.Forms.RadioButton RS232_Connect;
        private System.Windows.Forms.RadioButton radioButton_DHCP;

        [DllImport("Ws2_32.dll", CharSet = CharSet.Ansi)]
        private static extern int inet_addr(string ipaddr);
        
        /// <summary>
        /// Win32 ARP lookup: returns 0 on success and writes the resolved hardware address bytes
        /// into MacAddr.
        /// </summary>
        [DllImport("Iphlpapi.dll", CharSet = CharSet.Ansi)]
        static extern int SendARP(int DestIP, int SrcIP, ref long MacAddr, ref int PhyAddrLen);

        public ReConnectForm()
        {
            InitializeComponent();
            if (connect_ip.Length != 0)
                IPAddress_Connect.Text = connect_ip[0];
        }

        private void ReConnectForm_Load(object sender, EventArgs e)
        {
            // Requires the dialog to be shown with a MainForm owner; every connect path goes
            // through FormParent.
            FormParent = (MainForm)Owner;
            // Fills the list from the serial port names present now; with none, nothing is
            // selected and ComSel.Text is empty when a USB connect runs.
            ComSel.Items.AddRange(SerialPort.GetPortNames());
            if (ComSel.Items.Count != 0)
            {
                ComSel.SelectedIndex = 0;
            }
            else
            {
                ComSel.SelectedIndex = -1;
            }
        }

        private void ConnectChange_Click(object sender, EventArgs e)
        {
            // All three radio buttons share this handler; any sender other than the USB or
            // Ethernet button selects search mode.
            RadioButton choice = (RadioButton)sender;
            if (choice == RS232_Connect)
            {
                connect_type = 1;
                RS232_Net = false;
            }
            else if (choice == Net_Connect)
            {
                connect_type = 0;
                RS232_Net = true;
            }
            else
            {
                connect_type = 2;
                RS232_Net = true;
            }
        }

        /// <summary>
        /// Worker body for one search thread: probes host numbers Start through End inclusive on
        /// LAN1.LAN2.LAN3, e.g. Start 11 and End 20 covers a.b.c.11 to a.b.c.20.
        /// </summary>
        public void Search_IP_Process_Multi(object E_IP_Range)
        {
            try
            {
                IP_Range e = (IP_Range)E_IP_Range;
                IPAddress ip = null;
                string temp;
                String m_ip = "";

                m_ip = e.LAN1.ToString() + "." + e.LAN2.ToString() + "." + e.LAN3.ToString() + ".";
                for (int i = e.Start; i <= e.End; i++)
                {
                    ip = IPAddress.Parse(m_ip + i.ToString());

                    //ping the IP address to get its status
                    Ping p = new Ping();
                    PingOptions opt = new PingOptions();
                    opt.DontFragment = true;
                    byte[] buf = Encoding.ASCII.GetBytes("test");
                    int Timeout = 50;
                    // 50 ms timeout with a 4-byte payload; a host that does not answer in time is
                    // treated as absent.
                    PingReply reply = p.Send(ip, Timeout, buf, opt);
                    p.Dispose();
                    string macAddr = null;

                    temp = "";

                    // A reply adds one entry of the form IP, tab, 12-hex-digit MAC, CR LF; a
                    // non-reply adds nothing but still counts as probed.
                    if (reply.Status == IPStatus.Success)
                    {
                        temp += ip.ToString();
                        temp += "\t";
                        macAddr = GetMacUsingARP(ip.ToString());
                        temp += macAddr;
                        temp += "\r\n";
                    }
                    // The lock keeps each entry whole when threads append concurrently and keeps
                    // ProcessBarIndex an exact count of probed addresses, up to 255 per search.
                    lock (locker)
                    {
                        Search_Result += temp;
                        ProcessBarIndex++;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, e.g. from a ping, stops this thread's remaining range after
                // showing the message; the other threads keep going.
                MessageBox.Show(ex.ToString());
            }
        }
        /// <summary>
        /// Resolves an IPv4 address to its MAC via SendARP and returns it as 12 uppercase hex
        /// digits with no separators, or 000000000000 when the lookup fails.
        /// </summary>
        public static string GetMacUsingARP(string IPAddr)
        {
            IPAddress IP = IPAddress.Parse(IPAddr);

            // The IPAddress is a 32-bit value
            int ipAddr = (int)IP.Address;
            long macAddr = 0;
            // The length of MAC Address
            int macAddrLen = 6;
            // The int from IPAddress.Address keeps the address bytes in network order, as SendARP
            // takes them.
            int resp = SendARP(ipAddr, 0, ref macAddr, ref macAddrLen);            

            if (resp != 0)
            {
                macAddr = 0;  //return no MAC address found.    
            }

            // The MAC bytes sit in the long in memory order, so the hex string lists them last
            // byte first: bytes 00 11 22 33 44 55 give 554433221100.
            string tmpString = Convert.ToString(macAddr, 16).PadLeft(12, '0').ToUpper();
            int i = 12;

            StringBuilder sb = new StringBuilder();
            // Takes the two-digit pairs from the end backwards to restore wire order, turning
            // 554433221100 into 001122334455.
            for (int j = 0; j < 6; ++j)
            {
                sb.Append(tmpString.Substring(i - 2, 2));
                i = i - 2;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Runs the connect attempt for the selected mode; every path that reaches the end leaves a
        /// byte count in size, and only 21 counts as success.
        /// </summary>
        private void Connect_Bn_Click(object sender, EventArgs e)
        {
            byte[] MAC_Address = new byte[6];
            String MAC_file = "Mac_address.txt";
            // Fixed request sent on every path; the reply is expected as 21 bytes.
            byte[] sendData = { 0x7a, 0xc1, 0x5f, 0x04, 0x04, 0x00, 0x08 }; 

            byte[] tempData = new byte[25];
            int size = 0;
            String ip = "";

            if (connect_type == 0) //Net connect mode
            {
                // The typed address is rebuilt as dotted text so it can be parsed and later saved
                // as text in connect_ip.txt.
                m_IP = IPAddress_Connect.GetAddressBytes();
                ip = m_IP[0].ToString() + "." + m_IP[1].ToString() + "." + m_IP[2].ToString() + "." + m_IP[3].ToString();

                IPAddress remoteAddress = IPAddress.Parse(ip);
                    
                this.Cursor = Cursors.WaitCursor;
                // Port 9760 is used for both the typed and the searched address.
                if (!FormParent.E_Port.NetConnect(remoteAddress, 9760))
                {
                    this.Cursor = Cursors.Default;
                    MessageBox.Show("Open Ethernet failed.");
                    return;
                }
                //write current IP;

                StreamWriter sw = new StreamWriter("connect_ip.txt");
                using(sw)
                    sw.Write(ip);
                FormParent.E_Port.SendData(sendData, 0, sendData.Length);
                Thread.Sleep(500);
                // Asks for 9 bytes placed from offset 3; adding 12 below makes a full 9-byte reply
                // reach the 21 that the success check compares, as on the serial path.
                size = FormParent.E_Port.ReadData(tempData, 3, 9);
                this.Cursor = Cursors.Arrow;   

                size = size + 12;
                FormParent.Net_RS232 = true;
            }
            else
            {
                if (connect_type == 1)  //RS232 mode
                {
                    FormParent.m_Port.PortName = ComSel.Text;
                    if (!FormParent.m_Port.OpenPort(115200))
                    {
                        MessageBox.Show(FormParent.m_Port.PortName + " open failed.");
                        return;
                    }
                    // Stale input is dropped first so the 21 bytes read after the 300 ms wait
                    // belong to this request.
                    FormParent.m_Port.ClearReadBuf();
                    FormParent.m_Port.SendData(sendData, 0, sendData.Length);
                    Thread.Sleep(300);
                    size = FormParent.m_Port.ReadData(tempData, 0, 21);
                    FormParent.Net_RS232 = false;
                    // Reply bytes 13 to 18 are taken as the device MAC.
                    MAC_Address[0] = tempData[13];
                    MAC_Address[1] = tempData[14];
                    MAC_Address[2] = tempData[15];
                    MAC_Address[3] = tempData[16];
                    MAC_Address[4] = tempData[17];
                    MAC_Address[5] = tempData[18];
                    
                    // Only a full reply replaces the saved MAC.
                    if (size == 21)
                    {
                        StreamWriter sw2 = new StreamWriter(MAC_file);
                        using (sw2)
                        {
                            foreach (byte data in MAC_Address)
                            {
                                int d = data;
                                string ss;
                                // Values under 10 print as two decimal digits, which match hex for
                                // 0 to 9, so every byte becomes two uppercase hex digits: 0x05
                                // gives 05, 0x0A gives 0A, and the file holds 12 characters.
                                if (d < 10)
                                {
                                    ss = string.Format("{0:00}", d);
                                }
                                else
                                    ss = string.Format("{0:X2}", d);
                                sw2.Write(ss);
                            }
                        }
                    }
                }
                else  // net work IP auto connect
                {
                    // Needs a MAC saved by an earlier USB connect; a missing or empty file or an
                    // empty first line ends the attempt.
                    String[] Saved_MAC = System.IO.File.Exists(MAC_file)
                        ? System.IO.File.ReadAllLines(MAC_file) : new String[0];
                    if (Saved_MAC.Length == 0 || string.IsNullOrEmpty(Saved_MAC[0])) { return; }

                    // Only the first three octets of the typed address are used; the search covers
                    // hosts 1 to 255 of that network.
                    byte[] MSIP = IPAddress_Connect.GetAddressBytes();
                    byte[] MEIP = IPAddress_Connect.GetAddressBytes();
                    MSIP[3] = 1;
                    MEIP[3] = 255;
                    int IP_Total= 255;

                    Search_Result = "";
                    ProcessBarIndex = 0;
                    IP_Range IP_Range;
                    IP_Range.Start = MSIP[3];
                    // 255 hosts in blocks of 10 give 25 full blocks plus 5, so 26 threads; the
                    // last covers 251 to 255.
                    int total_thread = IP_Total / 10;
                    int mod_total = IP_Total % 10;

                    if (mod_total != 0)
                    {
                        total_thread++;
                    }
                    IP_Range.LAN1 = MSIP[0];
                    IP_Range.LAN2 = MSIP[1];
                    IP_Range.LAN3 = MSIP[2];
                    Thread[] S_IP = new Thread[total_thread];
                    for (int ii = 0; ii < total_thread; ii++)
                    {
                        if (ii == total_thread - 1)
                        {
                            if (mod_total == 0)
                            {
                                IP_Range.End = IP_Range.Start + 9;
                            }
                            else
                            {
                                IP_Range.End = IP_Range.Start + mod_total - 1;
                            }
                        }
                        else
                        {
                            IP_Range.End = IP_Range.Start + 9;
                        }
                        // Each lambda captures its own copy of the struct, since IP_Range itself
                        // keeps changing as the loop advances.
                        IP_Range Thread_IP_Range = IP_Range;
                        S_IP[ii] = new Thread(() => Search_IP_Process_Multi(Thread_IP_Range));
                        S_IP[ii].Start();
                        IP_Range.Start = IP_Range.Start + 10;
                    }
                    // Polls until every search thread has finished, pumping UI messages meanwhile
                    // so the dialog keeps repainting.
                    while (true)
                    {
                        int Alive_thread_num = 0;
                        for (int ii = 0; ii < total_thread; ii++)
                        {
                            if (S_IP[ii].IsAlive)
                            {
                                Alive_thread_num++;
                            }
                        }
                        if (Alive_thread_num == 0)
                        {
                            break;
                        }
                        Application.DoEvents();
                    }
                    
                    string Device_MAC = "";
                    int Search_Device_Total_num = 0;
                    Device_MAC_Effective_Number = 0;
                    Device_MAC_Effective= new String[255];
                    Device_IP_Effective = new String[255];

                    // Splitting on whitespace yields three tokens per entry, IP, MAC and the empty
                    // string between CR and LF, so the loop below visits indices 1, 4, 7 and so
                    // on, the MACs, with each IP one index before.
                    string[] split = Search_Result.Split(null);
                    
                    Search_Device_Total_num = split.Length;
                    My_Target_MAC = Saved_MAC[0].ToUpper();
                    
                    int My_Target_MAC_len = My_Target_MAC.Length;
                    for (int ii = 0; ii < Search_Device_Total_num; ii = ii + 2)
                    {
                        ii++;
                        if (ii >= Search_Device_Total_num)
                        {
                            break;
                        }
                        // Compares only as many leading characters as the saved MAC line has, so a
                        // 12-character line must match the whole MAC.
                        Device_MAC = split[ii].Substring(0, My_Target_MAC_len);

                        if (Device_MAC == My_Target_MAC)
                        {
                            // Up to 255 matches fit, one per probed host.
                            Device_MAC_Effective[Device_MAC_Effective_Number] = split[ii].Substring(0, 12);
                            Device_IP_Effective[Device_MAC_Effective_Number] = split[ii-1];
                            Device_MAC_Effective_Number++;
                        }
                    }
                    if (Device_MAC_Effective_Number == 0)
                    {
                        MessageBox.Show("No matched devices in the LAN.(" + My_Target_MAC + ")Plesae retry");
                        return;
                    }
                    else
                    {
                        // After this loop Device_MAC holds the IP of the last matched device,
                        // which is the address dialed below.
                        for (int ii = 0; ii < Device_MAC_Effective_Number; ii++)
                        {
                            Device_MAC = "";
                            Device_MAC += Device_IP_Effective[ii];
                        }
                    }

                    m_IP = IPAddress_Connect.GetAddressBytes();
                    ip = Device_MAC;
                    IPAddress remoteAddress = IPAddress.Parse(ip);
                    this.Cursor = Cursors.WaitCursor;
                    if (!FormParent.E_Port.NetConnect(remoteAddress, 9760))
                    {
                        this.Cursor = Cursors.Default;
                        MessageBox.Show("Open Ethernet failed.");
                        return;
                    }

                    //write current IP;
                    StreamWriter s_ip = new StreamWriter("connect_ip.txt");
                    using (s_ip)
                        s_ip.Write(ip);
                    FormParent.E_Port.SendData(sendData, 0, sendData.Length);
                    Thread.Sleep(500);
                    // Same 9-byte read and +12 adjustment as the typed-address path.
                    size = FormParent.E_Port.ReadData(tempData, 3, 9);
                    this.Cursor = Cursors.Arrow;

                    size = size + 12;
                    FormParent.Net_RS232 = true;
                }
            }
            
            // Success sets IsReconnect and DeviceOn for MainForm and closes the dialog; any other
            // count clears DeviceOn and keeps the dialog open for another try.
            if (size == 21)
            {
                FormParent.IsReconnect = true;
                FormParent.DeviceOn = true;

                this.Close();
                return;
            }
            else
            {
                FormParent.DeviceOn = false;
                MessageBox.Show("Failed");
                return;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the address box defaults to a fixed address until connect_ip.txt
        /// overrides it, and USB starts checked to match connect_type 1.
        /// </summary>
        private void InitializeComponent()
        {
            this.IPAddress_Connect = new IPAddressControlLib.IPAddressControl();
            this.EthernetText = new System.Windows.Forms.Label();
            this.ComSel = new System.Windows.Forms.ComboBox();
            this.ComText = new System.Windows.Forms.Label();
            this.Net_Connect = new System.Windows.Forms.RadioButton();
            this.RS232_Connect = new System.Windows.Forms.RadioButton();
            this.Connect_Bn = new System.Windows.Forms.PictureBox();
            this.radioButton_DHCP = new System.Windows.Forms.RadioButton();
            ((System.ComponentModel.ISupportInitialize)(this.Connect_Bn)).BeginInit();
            this.SuspendLayout();
            // 
            // IPAddress_Connect
            // 
            this.IPAddress_Connect.AllowInternalTab = false;
            this.IPAddress_Connect.AutoHeight = true;
            this.IPAddress_Connect.BackColor = System.Drawing.SystemColors.Window;
            this.IPAddress_Connect.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.IPAddress_Connect.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.IPAddress_Connect.Font = new System.Drawing.Font("PMingLiU", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.IPAddress_Connect.ForeColor = System.Drawing.Color.Black;
            this.IPAddress_Connect.Location = new System.Drawing.Point(56, 114);
            this.IPAddress_Connect.MinimumSize = new System.Drawing.Size(87, 23);
            this.IPAddress_Connect.Name = "IPAddress_Connect";
            this.IPAddress_Connect.ReadOnly = false;
            this.IPAddress_Connect.Size = new System.Drawing.Size(181, 23);
            this.IPAddress_Connect.TabIndex = 13;
            this.IPAddress_Connect.Text = "192.168.1.223";
            // 
            // EthernetText
            // 
            this.EthernetText.AutoSize = true;
            this.EthernetText.Font = new System.Drawing.Font("Calibri", 12F);
            this.EthernetText.Location = new System.Drawing.Point(25, 114);
            this.EthernetText.Name = "EthernetText";
            this.EthernetText.Size = new System.Drawing.Size(25, 19);
            this.EthernetText.TabIndex = 12;
            this.EthernetText.Text = "IP:";
            // 
            // ComSel
            // 
            this.ComSel.FormattingEnabled = true;
            this.ComSel.Location = new System.Drawing.Point(103, 40);
            this.ComSel.Name = "ComSel";
            this.ComSel.Size = new System.Drawing.Size(85, 20);
            this.ComSel.TabIndex = 11;
            // 
            // ComText
            // 
            this.ComText.AutoSize = true;
            this.ComText.Font = new System.Drawing.Font("Calibri", 12F);
            this.ComText.Location = new System.Drawing.Point(25, 39);
            this.ComText.Name = "ComText";
            this.ComText.Size = new System.Drawing.Size(72, 19);
            this.ComText.TabIndex = 10;
            this.ComText.Text = "Com Port:";
            // 
            // Net_Connect
            // 
            this.Net_Connect.AutoSize = true;
            this.Net_Connect.Font = new System.Drawing.Font("Calibri", 12F);
            this.Net_Connect.Location = new System.Drawing.Point(12, 80);
            this.Net_Connect.Name = "Net_Connect";
            this.Net_Connect.Size = new System.Drawing.Size(82, 23);
            this.Net_Connect.TabIndex = 9;
            this.Net_Connect.Text = "Ethernet";
            this.Net_Connect.UseVisualStyleBackColor = true;
            this.Net_Connect.Click += new System.EventHandler(this.ConnectChange_Click);
            // 
            // RS232_Connect
            // 
            this.RS232_Connect.AutoSize = true;
            this.RS232_Connect.Checked = true;
            this.RS232_Connect.Font = new System.Drawing.Font("Calibri", 12F);
            this.RS232_Connect.Location = new System.Drawing.Point(12, 12);
            this.RS232_Connect.Name = "RS232_Connect";
            this.RS232_Connect.Size = new System.Drawing.Size(53, 23);
            this.RS232_Connect.TabIndex = 8;
            this.RS232_Connect.TabStop = true;
            this.RS232_Connect.Text = "USB";
            this.RS232_Connect.UseVisualStyleBackColor = true;
            this.RS232_Connect.Click += new System.EventHandler(this.ConnectChange_Click);
            // 
            // Connect_Bn
            // 
            this.Connect_Bn.BackColor = System.Drawing.SystemColors.Control;
            this.Connect_Bn.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Connect_Bn.Image = global::VW1404C.Properties.Resources.Check;
            this.Connect_Bn.Location = new System.Drawing.Point(312, 185);
            this.Connect_Bn.Name = "Connect_Bn";
            this.Connect_Bn.Size = new System.Drawing.Size(34, 34);
            this.Connect_Bn.TabIndex = 14;
            this.Connect_Bn.TabStop = false;
            this.Connect_Bn.Click += new System.EventHandler(this.Connect_Bn_Click);
            // 
            // radioButton_DHCP
            // 
            this.radioButton_DHCP.AutoSize = true;
            this.radioButton_DHCP.Font = new System.Drawing.Font("Calibri", 12F);
            this.radioButton_DHCP.Location = new System.Drawing.Point(12, 176);
            this.radioButton_DHCP.Name = "radioButton_DHCP";
            this.radioButton_DHCP.Size = new System.Drawing.Size(64, 23);
            this.radioButton_DHCP.TabIndex = 16;
            this.radioButton_DHCP.Text = "DHCP";
            this.radioButton_DHCP.UseVisualStyleBackColor = true;
            this.radioButton_DHCP.Click += new System.EventHandler(this.ConnectChange_Click);
            // 
            // ReConnectForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(370, 231);
            this.Controls.Add(this.radioButton_DHCP);
            this.Controls.Add(this.Connect_Bn);
            this.Controls.Add(this.IPAddress_Connect);
            this.Controls.Add(this.EthernetText);
            this.Controls.Add(this.ComSel);
            this.Controls.Add(this.ComText);
            this.Controls.Add(this.Net_Connect);
            this.Controls.Add(this.RS232_Connect);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "ReConnectForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "ReConnectForm";
            this.Load += new System.EventHandler(this.ReConnectForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.Connect_Bn)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
