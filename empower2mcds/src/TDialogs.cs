using System.Threading;
using System.Windows.Forms;

namespace empower2mcds {
    /// <summary>
    /// File system selection dialogs (select a directory)
    /// </summary>
    internal class TDialogs {
        /// <summary>
        /// Select a directory
        /// </summary>
        /// <param name="aDirectoryPath">existing path or empty string</param>
        /// <returns>path to the selected directory</returns>
        public static string GetDirectory(string aDirectoryPath) {
            // Seeded with the caller's path so that a cancelled or blank selection returns the
            // input unchanged.
            string directoryPath = aDirectoryPath;
            // FolderBrowserDialog needs a single-threaded apartment, so the dialog runs on its own
            // STA thread whatever the caller's apartment state is; Join blocks until the user
            // closes it.
            var thread = new Thread(() => {
                using(var fbd = new FolderBrowserDialog()) {
                    if(string.IsNullOrEmpty(aDirectoryPath)) {
                        fbd.SelectedPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
                    } else {
                        fbd.SelectedPath = directoryPath;
                    }
                    if(fbd.ShowDialog() == DialogResult.OK && !string.IsNullOrWhiteSpace(fbd.SelectedPath)) {
                        directoryPath = fbd.SelectedPath;
                    }
                }
            });

            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();

            return directoryPath;
        }
    }
}
