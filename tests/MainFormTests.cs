/*
 * Checks that the windows build and show: the reconnect dialog is owned by the main window, its
 * connect picture is 34 by 34, and its address box holds the first line of connect_ip.txt. The
 * image window is checked to take its title from the path it opens and its size from the image.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Xunit;

// The dialog reads and writes its files in the working directory, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VW1404C.Tests
{
    public class MainFormTests
    {
        [Fact]
        public void MainWindowStartsAndOwnsTheReconnectDialog()
        {
            using (MainForm main = new MainForm())
            using (ReConnectForm dialog = new ReConnectForm())
            {
                main.Show();
                dialog.Show(main);
                Assert.Same(main, dialog.Owner);
                Assert.Equal(new Size(34, 34), ((PictureBox)dialog.Controls["Connect_Bn"]).Image.Size);
                // This reads connect_ip.txt from the working directory, so the file must exist
                // when the test runs.
                Assert.Equal(File.ReadAllLines("connect_ip.txt")[0], dialog.Controls["IPAddress_Connect"].Text);
            }
        }

        [Fact]
        public void ImageFormShowsTheImageTitledWithItsPath()
        {
            string path = Path.Combine(Path.GetTempPath(), "vw1404c-image-test.png");
            // The bitmap is disposed as soon as it is saved, before ImageForm opens the PNG at
            // that path.
            using (Bitmap bitmap = new Bitmap(160, 90))
            {
                bitmap.Save(path, ImageFormat.Png);
            }
            using (ImageForm form = new ImageForm(path))
            {
                form.Show();
                Assert.Equal(path, form.Text);
                Assert.Equal(new Size(160, 90), form.Size);
            }
        }
    }
}
