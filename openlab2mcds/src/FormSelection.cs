/*
 * A dialog that lets the user pick an OpenLab project, then a folder, a sequence or injections
 * within it, plus an output directory, and writes the choice into the shared options object when
 * Export is pressed. The project list is read when the form loads. Each project's tree is read
 * when that project is chosen, and any unloaded node when it is selected, with these reads run on
 * worker threads through Task.Run and the UI updated after each await. The last mode, directory
 * and overwrite flag are restored from the registry in the constructor and stored again only on
 * export.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

using Agilent.OpenLab.DataAnalysis.Api;
using Agilent.OpenLab.SharedServices;

namespace openlab2mcds
{
    public partial class FormSelection : Form
    {
        #region Properties
        /// <summary>
        /// Sort state for the injection list; it is cleared whenever another project is chosen.
        /// </summary>
        private readonly ListViewColumnSorter InjectionsColumnSorter;

        /// <summary>
        /// Maps project names shown in the combo box to project ids. Names must be unique, because
        /// Add throws on a duplicate.
        /// </summary>
        private Dictionary<string, int> ProjectsIds { get; set; }

        private UiFolder CurrentProject { get; set; }

        internal TOptions Options { get; private set; }

        private string SelectedProject { get; set; }

        /// <summary>
        /// Text colour for sequence nodes, set for each mode by UpdateViews.
        /// </summary>
        private Color SequenceColor = Color.Black;

        internal string DirectoryPath { get; private set; }
        #endregion

        internal FormSelection(TOptions aOptions)
        {
            InitializeComponent();

            Options = aOptions;

            ProjectsIds = new Dictionary<string, int>();
            SelectedProject = "";
            CurrentProject = null;

            // Parsing throws on a non-numeric stored value. The index is clamped to the three
            // modes, so 5 becomes 2 and -1 becomes 0. Setting it raises the type handler at once,
            // which, with no project loaded, just clears the tree.
            int value = int.Parse(WindowsRegistry.GetValue(WindowsRegistry.cKeyLastSelectionType, "2"));
            comboBoxType.SelectedIndex = value < 0 ? 0 : value >= comboBoxType.Items.Count ? comboBoxType.Items.Count - 1 : value;

            DirectoryPath = WindowsRegistry.GetValue(WindowsRegistry.cKeyLastDirectory, "");
            textBoxDirectory.Text = DirectoryPath;

            // The flag is stored as bool.ToString(), so only the text "True" checks the box.
            cbOverwrite.Checked = WindowsRegistry.GetValue(WindowsRegistry.cKeyOverwrite, "") == true.ToString();

            InjectionsColumnSorter = new ListViewColumnSorter();
            this.listViewInjections.ListViewItemSorter = InjectionsColumnSorter;

            treeViewDataSelection.ImageList = imageListDataSelection;

        }


        #region Event handler
        /// <summary>
        /// The connection is disposed when the method ends. Selecting the first project raises the
        /// project handler, which loads that project's tree.
        /// </summary>
        private void FormSelection_Load(object sender, EventArgs e)
        {
            using Connection connection = new Connection(TOpenlabInstance.LocalUrl, Options.UserTicket);

            foreach (ProjectInfo project in connection.Projects.GetAllProjectsInfo())
            {
                comboBoxCurrentProject.Items.Add(project.Name);
                ProjectsIds.Add(project.Name, project.Id);
            }

            if (comboBoxCurrentProject.Items.Count > 0)
            {
                comboBoxCurrentProject.SelectedIndex = 0;
            }

        }

        private void comboBoxType_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateViews();

            // The list is cleared because UpdateViews changes its colours and selection mode. The
            // tree is rebuilt so sequence nodes get the new SequenceColor.
            listViewInjections.Items.Clear();

            FillTreeViewDataSelection();

            UpdateControls();
        }

        /// <summary>
        /// An async void handler: the project's tree is built on a worker thread while the controls
        /// are locked, and the code after the await runs back on the UI thread. The old tree, list
        /// and sort state are cleared first, so nothing from the previous project stays visible.
        /// </summary>
        private async void comboBoxCurrentProject_SelectedIndexChanged(object sender, EventArgs e)
        {
            CurrentProject?.Clear();
            listViewInjections.Items.Clear();
            InjectionsColumnSorter.Clear();
            listViewInjections.Update();
            treeViewDataSelection.Nodes.Clear();

            SelectedProject = comboBoxCurrentProject.SelectedItem.ToString();

            if(ProjectsIds.TryGetValue(SelectedProject, out int selectedProjectId))
            {
                retrievingInformationLock();
                CurrentProject = await Task<UiFolder>.Run(() => GetProjectInfo(selectedProjectId, SelectedProject));
                retrievingInformationUnlock();
            }
            else
            {
                throw new ApplicationException("Project infomation is out of date.");
            }

            FillTreeViewDataSelection();

        }

        /// <summary>
        /// Loads a node the first time it is selected, then shows its injections and refreshes the
        /// export button.
        /// </summary>
        private async void treeViewDataSelection_AfterSelect(object sender, TreeViewEventArgs e)
        {
            listViewInjections.Items.Clear();
            UiNodeInfo nodeInfo = (UiNodeInfo)treeViewDataSelection.SelectedNode.Tag;

            if (!nodeInfo.IsUpdated)
            {
                List<string> pathList = GetSelectedNodePath();

                retrievingInformationLock();
                // LoadNodeContents returns its error as text rather than throwing on the worker.
                // The error is raised here on the UI thread, after the controls are unlocked.
                string errorMessage = await Task<string>.Run(() => LoadNodeContents(pathList, nodeInfo.Type, nodeInfo.NameExt));
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    retrievingInformationUnlock();
                    throw new ApplicationException(errorMessage);
                }

                // The folder loader swaps in a new node-info object, so the Tag is replaced with
                // the one now held in the model. The check covers the case where no node is
                // selected any more.
                if (treeViewDataSelection.SelectedNode != null)
                {
                    treeViewDataSelection.SelectedNode.Tag = CurrentProject.GetNodeInfo(pathList, nodeInfo.Type == NodeType.Sequence ? nodeInfo.NameExt : "");
                }

                // Gives focus back to the tree, which was disabled while loading.
                treeViewDataSelection.Select();
                retrievingInformationUnlock();
            }

            FillInjectionList();
            UpdateControls();
        }

        private void listViewInjections_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Outside Injections mode, list rows are not allowed to stay selected.
            if (comboBoxType.SelectedIndex != 2)
            {
                listViewInjections.SelectedItems.Clear();
            }

            UpdateControls();
        }

        private void ListViewInjections_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            InjectionsColumnSorter.Setup(e.Column);
            InjectionsColumnSorter.Switch(e.Column);
            listViewInjections.Sort();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Copies the selection into Options. FolderPath is the chain of folder nodes from the
        /// project root down to the selected node, including it but excluding the root. Sequence
        /// mode or higher adds a sequence entry, and Injections mode also adds the data file of
        /// each selected row. A tree node must be selected here.
        /// </summary>
        private void buttonExport_Click(object sender, EventArgs e)
        {
            // Sets Options
            Options.ProjectName = SelectedProject;
            Options.BaseDirectoryPath = textBoxDirectory.Text;
            TOptions.Overwrite = cbOverwrite.Checked;

            TreeNode treeNode = treeViewDataSelection.SelectedNode;
            Options.FolderPath.Clear();
            while (treeNode.Parent != null)
            {
                if (((UiNodeInfo)treeNode.Tag).Type == NodeType.Folder)
                    Options.FolderPath.Insert(0, treeNode.Text);

                treeNode = treeNode.Parent;
            }

            Options.SequenceList.Clear();
            Options.InjectionList.Clear();
            if (comboBoxType.SelectedIndex > 0)
            {
                UiNodeInfo selectedNodeInfo = (UiNodeInfo)treeViewDataSelection.SelectedNode.Tag;
                // A folder gives a sequence entry only when it holds single-sample injections.
                if (selectedNodeInfo.Type == NodeType.Folder && selectedNodeInfo.Injections.Count > 0)
                    Options.SequenceList.Add(""); // all sequences
                else if (selectedNodeInfo.Type == NodeType.Sequence)
                    Options.SequenceList.Add(treeViewDataSelection.SelectedNode.Text);
            }
            if (comboBoxType.SelectedIndex > 1)
            {
                foreach (ListViewItem item in listViewInjections.SelectedItems)
                    Options.InjectionList.Add(item.SubItems[1].Text); // strictly SubItems[1] is the data file name
            }

            // The registry is written only here, so a cancelled dialog keeps the previously stored
            // values.
            DialogResult = DialogResult.OK;

            // Register selected value
            WindowsRegistry.UpdateKey(WindowsRegistry.cKeyLastSelectionType, comboBoxType.SelectedIndex.ToString());
            WindowsRegistry.UpdateKey(WindowsRegistry.cKeyOverwrite, cbOverwrite.Checked.ToString());
            WindowsRegistry.UpdateKey(WindowsRegistry.cKeyLastDirectory, textBoxDirectory.Text);
            Close();
        }

        /// <summary>
        /// An empty result from the directory dialog keeps the current path; in either case the
        /// export button state is checked again.
        /// </summary>
        private void buttonBrowser_Click(object sender, EventArgs e)
        {
            string folderPath = TDialogs.GetDirectory(textBoxDirectory.Text);

            if (!string.IsNullOrEmpty(folderPath))
            {
                DirectoryPath = folderPath;
                textBoxDirectory.Text = folderPath;
            }

            UpdateControls();
        }
        #endregion
    }
}
