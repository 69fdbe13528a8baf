/*
 * Shows a plain message box with the given text and caption.
 */
using System.Windows.Forms;

namespace Tibialoader
{
    public static class TMessageBox
    {
        public static void Show(string text, string caption)
        {
            MessageBox.Show(text, caption);
        }
    }
}
