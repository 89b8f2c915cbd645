using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace RalmeTec.View.DashboardNS
{
    /// <summary>
    /// Asks for the template repository folder, starting at SelectedPath.
    /// </summary>
    public class ChooseRepositoryDialog
    {
        private readonly Window _owner;

        public ChooseRepositoryDialog(Window owner)
        {
            _owner = owner;
        }

        public string SelectedPath { get; set; }

        /// <summary>
        /// Shows the folder dialog over the owner window; true when a folder was chosen, which is
        /// then in SelectedPath.
        /// </summary>
        public bool? DoModal()
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog { SelectedPath = SelectedPath ?? string.Empty })
            {
                NativeWindow ownerWindow = new NativeWindow();
                if (_owner != null)
                {
                    ownerWindow.AssignHandle(new WindowInteropHelper(_owner).Handle);
                }
                try
                {
                    if (dialog.ShowDialog(ownerWindow) != DialogResult.OK)
                    {
                        return false;
                    }
                }
                finally
                {
                    ownerWindow.ReleaseHandle();
                }
                SelectedPath = dialog.SelectedPath;
                return true;
            }
        }
    }
}
