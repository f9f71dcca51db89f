/*
 * Main window that opens a connection dialog and image viewer windows. Connect shows ReConnectForm
 * modally with this form as owner; that dialog opens one of the shared connector fields below and
 * writes DeviceOn and Net_RS232 back, which the handler turns into the status text. Open Image
 * loads a chosen file into a separate ImageForm window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ConnectorTool;

namespace VW1404C
{
    public partial class MainForm : Form
    {
        #region struct
        public struct VWParameter
        {
            public int DH;
            public int DV;
            public int SelectArea;
            public int MaskL;
            public int MaskR;
            public int MaskT;
            public int MaskB;
            public int HS;
            public int VS;
            public int Width;
            public int Height;
            public int OutputResolution;

            /// <summary>
            /// Assigns p1 through p12 to the fields in declaration order, so p1 is DH and p12 is
            /// OutputResolution.
            /// </summary>
            public VWParameter(int p1, int p2, int p3, int p4, int p5, int p6, int p7, int p8, int p9, int p10, int p11, int p12)
            {
                DH = p1;
                DV = p2;
                SelectArea = p3;
                MaskL = p4;
                MaskR = p5;
                MaskT = p6;
                MaskB = p7;
                HS = p8;
                VS = p9;
                Width = p10;
                Height = p11;
                OutputResolution = p12;
            }
        }

        public struct VideoMode
        {
            public byte RotationMode;
            public byte VideoWallMode;
        }

        public struct ProgressParameter
        {
            public int BarMax;
            public int DelayNum;
        }
        #endregion  //struct
        #region Declaration
        public delegate void SetText(string text);
        private delegate void DoDataDelegate(object par);
        public delegate void EnableLoad(bool en);
        #endregion

        /// <summary>
        /// Both connectors live here so ReConnectForm, which reaches them through its Owner, can
        /// open one and other code can use it after the dialog closes.
        /// </summary>
        public SerialConnector m_Port = new SerialConnector();
        public Netconnector E_Port = new Netconnector();
        public bool Net_RS232;
        public bool IsReconnect;
        /// <summary>
        /// Written by ReConnectForm after a connect attempt; closing the dialog without one leaves
        /// the previous value, so the status can still read connected.
        /// </summary>
        public bool DeviceOn;

        public MainForm()
        {
            InitializeComponent();
        }

        private void ConnectButton_Click(object sender, EventArgs e)
        {
            using (ReConnectForm reConnect = new ReConnectForm())
            {
                // Passing this as owner is required, since ReConnectForm casts its Owner to
                // MainForm on load.
                reConnect.ShowDialog(this);
            }
            if (!DeviceOn)
            {
                StatusText.Text = "Not connected";
            }
            else if (Net_RS232)
            {
                StatusText.Text = "Ethernet connected";
            }
            else
            {
                StatusText.Text = "USB connected";
            }
        }

        private void OpenImageButton_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog openFile = new OpenFileDialog())
            {
                if (openFile.ShowDialog(this) == DialogResult.OK)
                {
                    new ImageForm(openFile.FileName).Show();
                }
            }
        }
    }

    internal class ImageForm : Form
    {
        public Image image;

        public ImageForm(string Filename)
        {
            LoadImage(Filename);
        }
        
        public void LoadImage(string Filename)
        {
            Image previous = image;
            // The new image is loaded before the old one is released, so a file that fails to load
            // throws here and leaves the previous image in place.
            image = Image.FromFile(Filename);
            if (previous != null)
            {
                previous.Dispose();
            }
            Text = Filename;
            // Window size, border included, is set to the image's pixel size; OnPaint then
            // stretches the image over that whole size.
            Height = image.Height;
            Width = image.Width;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.DrawImage(image, 0, 0, Width, Height);
        }

        /// <summary>
        /// Releases the image, and with it the file, when the window closes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && image != null)
            {
                image.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
