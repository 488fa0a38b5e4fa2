/*
 * Lets the user pick what to export, then hands the choice back through Options and InjectionsIds.
 * The constructor fills the controls from Options or from the registry. Connect fills projectTree
 * and the tree view, and copies the connecting credentials into Options. Selecting a node opens a
 * TEmpowerSession with those Options and lists that project's injections. Export copies every
 * control into Options, collects the chosen injection ids and saves the choices. UpdateControls
 * runs after each change, so Export is enabled only once a project is selected and the needed
 * fields are set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GalviVan.Synphony.Cannon.WinApp;
using MillenniumToolkit;

namespace empower2mcds
{
    /// <summary>
    /// Interactive choice of what to export: logon, project, whole project or chosen injections, output folder,
    /// overwrite and centroid. Export fills Options and InjectionsIds and returns OK.
    /// </summary>
    public partial class FormSelection : Form
    {
        #region Properties
        /// <summary>
        /// The list view sorts through this instance, and the column click handler drives it;
        /// selecting a new project resets it with Clear before the new injections are listed.
        /// </summary>
        private readonly ListViewColumnSorter InjectionsColumnSorter;

        /// <summary>
        /// A plain field rather than a property, because a readonly field cannot be passed by ref
        /// outside the constructor, and TEmpowerInstance.ProjectNames takes it by ref.
        /// </summary>
        private Tornero.TProject projectTree;

        internal Tornero.TProject ProjectTree
        {
            get { return projectTree; }
        }

        internal TOptions Options { get; private set; }

        internal List<int> InjectionsIds { get; private set; }
        #endregion

        internal FormSelection(TOptions aOptions)
        {
            InitializeComponent();

            Options = aOptions;
            projectTree = new Tornero.TProject();
            InjectionsIds = new List<int>();

            // A user name given in Options wins; otherwise the last user name saved by Export is
            // used.
            textBoxUser.Text = string.IsNullOrEmpty(Options.UserName) ? WindowsRegistry.GetValue(WindowsRegistry.cKeyLastUserName, "") : Options.UserName;
            comboBoxService.Items.AddRange(TEmpowerInstance.Services().ToArray());
            // If Options.Service is not listed, IndexOf gives -1 and Max falls back to 0. For
            // example, a service at index 2 gives Max(2, 0) = 2, and an empty list gives Max(-1,
            // -1) = -1, which means no selection.
            comboBoxService.SelectedIndex = Math.Max(comboBoxService.Items.IndexOf(Options.Service), comboBoxService.Items.Count > 0 ? 0 : -1);

            // The stored type is clamped to the combo's range: 0 whole project, 1 chosen injections.
            int value = int.Parse(WindowsRegistry.GetValue(WindowsRegistry.cKeyLastSelectionType, "0"));
            // For example, with two entries a stored 5 gives Min(5, 1) = 1, and a stored -3 gives
            // Max(-3, 0) = 0.
            comboBoxType.SelectedIndex = Math.Min(Math.Max(value, 0), comboBoxType.Items.Count - 1);

            textBoxDirectory.Text = WindowsRegistry.GetValue(WindowsRegistry.cKeyLastDirectory, "");
            // A missing key returns "", which never equals "True", so the box starts unchecked.
            cbOverwrite.Checked = WindowsRegistry.GetValue(WindowsRegistry.cKeyOverwrite, "") == true.ToString();
            cbCentroid.Checked = WindowsRegistry.GetValue(WindowsRegistry.cKeyGetCentroid, "") == true.ToString();

            InjectionsColumnSorter = new ListViewColumnSorter();
            listViewInjections.ListViewItemSorter = InjectionsColumnSorter;

            UpdateControls();
        }

        private void UpdateControls()
        {
            // The injection list only matters for type 1. Type 0 exports the whole project, so it
            // needs only a node and a folder.
            listViewInjections.Enabled = comboBoxType.SelectedIndex == 1;
            buttonExport.Enabled = treeViewProjects.SelectedNode != null && textBoxDirectory.Text.Length > 0 &&
                (comboBoxType.SelectedIndex == 0 || listViewInjections.SelectedItems.Count > 0);
        }

        private static void FillTree(TreeNodeCollection aNodes, Tornero.TProject aProject)
        {
            // Only the sub-projects become nodes; the root TProject is not added, so each node
            // path starts at a top-level sub-project name.
            foreach (Tornero.TProject subProject in aProject.SubProjects)
            {
                FillTree(aNodes.Add(subProject.Name).Nodes, subProject);
            }
        }

        #region Event handler
        private void buttonConnect_Click(object sender, EventArgs e)
        {
            // Only the encrypted form is handed on. The same string is kept in Options when the
            // connection succeeds.
            string password = Utils_Crypt.EncryptString(textBoxPassword.Text);
            treeViewProjects.Nodes.Clear();
            listViewInjections.Items.Clear();

            // ProjectNames returns the message to show and refills projectTree; a non-empty tree
            // is the sign of success.
            labelMessage.Text = TEmpowerInstance.ProjectNames(comboBoxService.Text, textBoxUser.Text, password, ref projectTree);
            if (projectTree.Count > 0)
            {
                // The injections of a project are listed with the credentials that connected.
                Options.Service = comboBoxService.Text;
                Options.UserName = textBoxUser.Text;
                Options.Password = password;
                FillTree(treeViewProjects.Nodes, projectTree);
                treeViewProjects.ExpandAll();
            }

            UpdateControls();
        }

        private void treeViewProjects_AfterSelect(object sender, TreeViewEventArgs e)
        {
            listViewInjections.Items.Clear();
            InjectionsColumnSorter.Clear();

            // Node paths use the tree's '\' separator, as the project paths do.
            using (var session = new TEmpowerSession(e.Node.FullPath, Options))
            {
                if (session.IsLogged)
                {
                    // Every id greater than -1 matches, so all injections of the project are
                    // fetched.
                    var viewer = new InjectionViewer { Criteria = mtkCriteria.mtkSearch };
                    viewer.SearchFields.Add(new SearchField
                    {
                        Operator = mtkOperator.mtkGT,
                        Condition = "-1",
                        Name = "InjectionId",
                        Type = mtkFieldType.mtkInjection
                    });
                    foreach (Injection injection in viewer.Fetch())
                    {
                        // The column order matters: Export reads InjectionId from index 4.
                        listViewInjections.Items.Add(new ListViewItem(new[] { "SampleName", "SampleSetName", "Vial", "Injection", "InjectionId" }
                            .Select(field => (string)Convert.ToString(injection.Get(field))).ToArray()));
                    }
                }
                else
                {
                    labelMessage.Text = session.ErrorMessage;
                }
            }

            UpdateControls();
        }

        private void Controls_Changed(object sender, EventArgs e)
        {
            UpdateControls();
        }

        private void listViewInjections_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            InjectionsColumnSorter.Setup(e.Column);
            InjectionsColumnSorter.Switch(e.Column);
            listViewInjections.Sort();
        }

        private void buttonDirectory_Click(object sender, EventArgs e)
        {
            textBoxDirectory.Text = TDialogs.GetDirectory(textBoxDirectory.Text);
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // Options may already hold the service, user and password set by a successful connect.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void buttonExport_Click(object sender, EventArgs e)
        {
            // FullPath joins node texts with '\', so "A\B" becomes ["A", "B"], from the top-level
            // project down to the selected one.
            Options.SelectedProjectPath = treeViewProjects.SelectedNode.FullPath.Split('\\').ToList();
            Options.FolderPath = textBoxDirectory.Text;
            Options.Service = comboBoxService.Text;
            Options.UserName = textBoxUser.Text;
            // The password is encrypted again from the text box, so a password edited after
            // connecting is the one exported.
            Options.Password = Utils_Crypt.EncryptString(textBoxPassword.Text);
            Options.IsCentroidOption = cbCentroid.Checked;
            // Overwrite is set on the TOptions type, not on this Options instance.
            TOptions.Overwrite = cbOverwrite.Checked;

            // No id means the whole project, its sub-projects included.
            InjectionsIds.Clear();
            if (comboBoxType.SelectedIndex == 1)
            {
                foreach (ListViewItem item in listViewInjections.SelectedItems)
                {
                    // The text was written by Convert.ToString of the injection's InjectionId
                    // field.
                    InjectionsIds.Add(int.Parse(item.SubItems[4].Text));
                }
            }

            DialogResult = DialogResult.OK;

            // The registry is written only on Export. Cancel keeps the previous choices.
            WindowsRegistry.UpdateKey(WindowsRegistry.cKeyLastSelectionType, comboBoxType.SelectedIndex.ToString());
            WindowsRegistry.UpdateKey(WindowsRegistry.cKeyOverwrite, cbOverwrite.Checked.ToString());
            WindowsRegistry.UpdateKey(WindowsRegistry.cKeyGetCentroid, cbCentroid.Checked.ToString());
            WindowsRegistry.UpdateKey(WindowsRegistry.cKeyLastDirectory, textBoxDirectory.Text);
            WindowsRegistry.UpdateKey(WindowsRegistry.cKeyLastUserName, textBoxUser.Text);
            Close();
        }
        #endregion
    }
}
