// Stand-in for the FolderPickerLib folder picker, which no package registry serves: it hands on to
// the framework's own folder browser dialog.
using System.Windows.Forms;

namespace FolderPickerLib
{
    public class FolderPickerDialog
    {
        public string SelectedPath { get; private set; }

        public bool? ShowDialog()
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }

                SelectedPath = dialog.SelectedPath;
                return true;
            }
        }
    }
}
