/*
 * Shows a folder picker and returns the chosen path, or the input path when the dialog is canceled
 * or returns a blank selection.
 */
using System.Threading;
using System.Windows.Forms;

namespace chromeleon2mcds
{
	internal class TDialogs
	{
		public static string GetDirectory(string aDirectoryPath)
		{
			string wDirectoryPath = aDirectoryPath;
			// The dialog runs on its own STA thread, and Join blocks the caller until it closes.
			// An empty input starts the dialog at the user profile folder.
			Thread t = new Thread(() =>
			{
				using (FolderBrowserDialog dialog = new FolderBrowserDialog())
				{
					if (string.IsNullOrEmpty(aDirectoryPath))
					{
						dialog.SelectedPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
					
					}
					else
					{
						dialog.SelectedPath = wDirectoryPath;
					}
					if (dialog.ShowDialog() == DialogResult.OK && !string.IsNullOrWhiteSpace(dialog.SelectedPath))
					{
						wDirectoryPath = dialog.SelectedPath;
					}
				}
			});
			t.SetApartmentState(ApartmentState.STA);
			t.Start();
			t.Join();

			return wDirectoryPath;
		}
	}
}
