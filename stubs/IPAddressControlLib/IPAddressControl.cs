// Stands in for the third-party IPAddressControlLib.IPAddressControl, which no registry serves:
// a text box holding a dotted IPv4 address, with only the members VW1404C uses.
using System.Windows.Forms;

namespace IPAddressControlLib
{
    public class IPAddressControl : TextBox
    {
        public bool AllowInternalTab { get; set; }
        public bool AutoHeight { get; set; }

        /// <summary>
        /// The four octets of the typed address; a missing or unreadable field gives 0.
        /// </summary>
        public byte[] GetAddressBytes()
        {
            byte[] bytes = new byte[4];
            string[] fields = Text.Split('.');
            for (int i = 0; i < 4 && i < fields.Length; i++)
            {
                byte.TryParse(fields[i].Trim(), out bytes[i]);
            }
            return bytes;
        }
    }
}
