/*
 * Shows a text to the user in a message box with a fixed caption.
 */
using System.Windows.Forms;

namespace NetAffxDownloadTool
{
    internal static class MsgBox
    {
        public static void ShowMessage(string message)
        {
            MessageBox.Show(message, "NetAffx Download Service");
        }
    }
}
