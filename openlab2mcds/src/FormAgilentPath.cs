using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace openlab2mcds
{
    /// <summary>
    /// Asks for the Agilent install folder: shows which of the dependency files are found under
    /// the folder, and allows OK only when all of them are.
    /// </summary>
    public partial class FormAgilentPath : Form
    {
        private readonly List<string> Dependencies;

        internal string OpenLabPath => textBoxPath.Text;

        internal FormAgilentPath(string aPath, List<string> aDependencies)
        {
            InitializeComponent();

            Dependencies = aDependencies;
            textBoxPath.Text = aPath;
            UpdateFiles();
        }

        private void UpdateFiles()
        {
            bool allFound = true;
            listViewFiles.Items.Clear();
            foreach (string dependency in Dependencies)
            {
                bool found = File.Exists(Path.Combine(textBoxPath.Text, dependency));
                allFound &= found;
                listViewFiles.Items.Add(new ListViewItem(new[] { dependency, found ? "found" : "missing" }));
            }
            buttonOK.Enabled = allFound;
        }

        private void textBoxPath_TextChanged(object sender, EventArgs e)
        {
            UpdateFiles();
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            textBoxPath.Text = TDialogs.GetDirectory(textBoxPath.Text);
        }
    }
}
