/*
 * Shows a folder picker and returns the chosen directory, or the given path unchanged when the
 * user cancels or picks a blank path.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace openlab2mcds {
    internal class TDialogs {
        public static string GetDirectory(string aDirectoryPath) {
            string lDirectoryPath = aDirectoryPath;
            // The lambda writes the selection into the captured local, which the caller reads only
            // after the thread has finished.
            Thread lThread = new(() => {
                using var lFolderBrowserDialog = new FolderBrowserDialog();
                if (string.IsNullOrEmpty(aDirectoryPath))
                    lFolderBrowserDialog.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                else
                    lFolderBrowserDialog.SelectedPath = lDirectoryPath;
                if (lFolderBrowserDialog.ShowDialog() == DialogResult.OK &&
                    !string.IsNullOrWhiteSpace(lFolderBrowserDialog.SelectedPath)) {
                    lDirectoryPath = lFolderBrowserDialog.SelectedPath;
                }
            });
            // The folder dialog needs a single-threaded apartment, and this must be set before
            // Start; Join then blocks the caller until the dialog closes.
            lThread.SetApartmentState(ApartmentState.STA);
            lThread.Start();
            lThread.Join();
            return lDirectoryPath;
        }
    }
}
