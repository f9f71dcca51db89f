using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace VW1404C.Tests
{
    /// <summary>
    /// Drives the reconnect dialog as a user does, against the device stand-in on the stand-in
    /// LAN of stubs/lan.sh.
    /// </summary>
    public class ReConnectTests
    {
        private readonly MainForm main = new MainForm();

        /// <summary>
        /// Puts back the files as shipped, so no test reads what another saved.
        /// </summary>
        public ReConnectTests()
        {
            File.WriteAllText("connect_ip.txt", "127.0.0.1");
            File.WriteAllText("Mac_address.txt", Environment.NewLine);
        }

        /// <summary>
        /// Opens the dialog owned by the main window, clicks the radio button named choice unless
        /// it is null, types field's text and presses the check, pressing OK on each message box
        /// it shows; returns the dialog.
        /// </summary>
        private ReConnectForm Connect(string choice, string field, string text)
        {
            ReConnectForm dialog = new ReConnectForm();
            main.Show();
            dialog.Show(main);
            if (choice != null)
            {
                ((RadioButton)dialog.Controls[choice]).PerformClick();
            }
            dialog.Controls[field].Text = text;
            using (Timer okPresser = new Timer { Interval = 100 })
            {
                okPresser.Tick += (sender, e) =>
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(form => form.Modal).ToArray())
                    {
                        box.Close();
                    }
                };
                okPresser.Start();
                typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(dialog.Controls["Connect_Bn"], new object[] { EventArgs.Empty });
            }
            return dialog;
        }

        [Fact]
        public void UsbConnectSavesTheDeviceMac()
        {
            // USB is the choice shown when the dialog opens.
            Assert.True(Connect(null, "ComSel", "/dev/ttyUSB9").IsDisposed);
            Assert.True(Connect("RS232_Connect", "ComSel", "/dev/ttyUSB9").IsDisposed);
            Assert.True(main.DeviceOn);
            Assert.False(main.Net_RS232);
            Assert.Equal("02140C0A0B07", File.ReadAllText("Mac_address.txt"));
            // A new pseudo-terminal, which nothing answers, leaves the saved MAC as it was.
            Assert.False(Connect(null, "ComSel", "/dev/ptmx").IsDisposed);
            Assert.False(main.DeviceOn);
            Assert.Equal("02140C0A0B07", File.ReadAllText("Mac_address.txt"));
        }

        [Fact]
        public void EthernetConnectSavesTheAddress()
        {
            Assert.True(Connect("Net_Connect", "IPAddress_Connect", "10.231.4.7").IsDisposed);
            Assert.True(main.DeviceOn);
            Assert.True(main.Net_RS232);
            Assert.Equal("10.231.4.7", File.ReadAllText("connect_ip.txt"));
        }

        [Fact]
        public void ScanFindsTheDeviceBySavedMac()
        {
            File.WriteAllText("Mac_address.txt", "02140C0A0B07");
            Assert.True(Connect("radioButton_DHCP", "IPAddress_Connect", "10.231.4.200").IsDisposed);
            Assert.True(main.DeviceOn);
            Assert.True(main.Net_RS232);
            Assert.Equal("10.231.4.7", File.ReadAllText("connect_ip.txt"));
        }

        [Fact]
        public void ScanWithoutSavedMacDoesNotConnect()
        {
            Assert.False(Connect("radioButton_DHCP", "IPAddress_Connect", "10.231.4.200").IsDisposed);
            Assert.False(main.DeviceOn);
            // On a first run neither file exists yet.
            File.Delete("connect_ip.txt");
            File.Delete("Mac_address.txt");
            Assert.False(Connect("radioButton_DHCP", "IPAddress_Connect", "10.231.4.200").IsDisposed);
            Assert.False(main.DeviceOn);
        }

        [Fact]
        public void ArpGivesMacBytesInOrderOrZeros()
        {
            Assert.Equal(IPStatus.Success, new Ping().Send("10.231.4.7", 1000).Status);
            Assert.Equal("02140C0A0B07", ReConnectForm.GetMacUsingARP("10.231.4.7"));
            Assert.Equal("000000000000", ReConnectForm.GetMacUsingARP("127.0.0.1"));
        }
    }
}
