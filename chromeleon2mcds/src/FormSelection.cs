using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace chromeleon2mcds
{
	/// <summary>
	/// Selection window of an interactive export: the injections, sequences or folders picked in the
	/// Chromeleon object picker, the output folder and the overwrite rule.
	/// </summary>
	public partial class FormSelection : Form
	{
		#region Properties
		internal TOptions Options { get; private set; }

		/// <summary>
		/// When set, the object picker opens as soon as the form is shown.
		/// </summary>
		internal bool AutoLoad { get; set; }

		private List<string> Uris = new List<string>();
		private List<string> Injections = new List<string>();
		private List<string> Sequences = new List<string>();
		private List<string> Folders = new List<string>();
		private string DataVault = "";
		#endregion

		internal FormSelection(TOptions aOptions)
		{
			InitializeComponent();

			Options = aOptions;
			AutoLoad = true;

			textBoxDirectory.Text = WindowsRegistry.GetValue(WindowsRegistry.cKeyLastDirectory, "");
			// The flag is stored as bool.ToString(), which is "True".
			cbOverwrite.Checked = WindowsRegistry.GetValue(WindowsRegistry.cKeyOverwrite, "") == true.ToString();

			UpdateControls();
		}

		private void SelectData()
		{
			try
			{
				Uris = TChromeleonInstance.GetUris(ref Injections, ref Sequences, ref Folders, ref DataVault);
			}
			catch (ApplicationException e)
			{
				Uris.Clear();
				MessageBox.Show(this, e.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}

			listViewSelection.Items.Clear();
			AddItems("Injection", Injections);
			AddItems("Sequence", Sequences);
			AddItems("Folder", Folders);
			labelDataVault.Text = DataVault;

			UpdateControls();
		}

		private void AddItems(string aType, List<string> aNames)
		{
			foreach (var wName in aNames)
			{
				listViewSelection.Items.Add(new ListViewItem(new[] {aType, wName}));
			}
		}

		private void UpdateControls()
		{
			buttonExport.Enabled = Uris.Count > 0 && !string.IsNullOrWhiteSpace(textBoxDirectory.Text);
		}

		#region Event handler
		private void FormSelection_Shown(object sender, EventArgs e)
		{
			if (AutoLoad)
			{
				SelectData();
			}
		}

		private void buttonSelect_Click(object sender, EventArgs e)
		{
			SelectData();
		}

		private void textBoxDirectory_TextChanged(object sender, EventArgs e)
		{
			UpdateControls();
		}

		private void buttonBrowser_Click(object sender, EventArgs e)
		{
			textBoxDirectory.Text = TDialogs.GetDirectory(textBoxDirectory.Text);
		}

		private void buttonCancel_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}

		private void buttonExport_Click(object sender, EventArgs e)
		{
			Options.ChromeleonUris = Uris;
			Options.ChromeleonDataVault = DataVault;
			// The folders of the selection, relative to the data vault as -t takes them.
			Options.ChromeleonPaths = Folders;
			Options.BaseDirectoryPath = textBoxDirectory.Text;
			// Overwrite is set on the TOptions type, not on this Options instance.
			TOptions.Overwrite = cbOverwrite.Checked;

			WindowsRegistry.UpdateKey(WindowsRegistry.cKeyOverwrite, cbOverwrite.Checked.ToString());
			WindowsRegistry.UpdateKey(WindowsRegistry.cKeyLastDirectory, textBoxDirectory.Text);

			DialogResult = DialogResult.OK;
			Close();
		}
		#endregion
	}
}
