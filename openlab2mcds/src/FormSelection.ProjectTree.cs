/*
 * Builds and drives the project tree shown in the form. Opening a project reads the results
 * directory and creates folders and sequences recursively, but loads single-sample injections only
 * for the project root. Subfolders and sequences keep IsUpdated false and are filled later, when
 * selected, by finding the matching directory again by name and reloading it. Tree nodes carry the
 * model's node-info objects as Tags, and the mode in the type combo box decides node colours,
 * which selections enable export, and whether the injection list allows multi-select. The lock and
 * unlock pair disables input while background loading runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Agilent.OpenLab.DataAnalysis.Api;
using Agilent.OpenLab.DataAnalysis.Api.Client;
using Agilent.OpenLab.SharedServices;

namespace openlab2mcds
{
    public partial class FormSelection
    {
        /// <summary>
        /// Runs on a worker thread started by the project combo handler and builds the whole folder
        /// tree for one project. On failure the message goes to the main form, and the partly
        /// filled folder is still returned and marked updated, so the tree shows whatever was read
        /// before the error.
        /// </summary>
        private UiFolder GetProjectInfo(int selectedProjectId, string aName)
        {
            UiFolder projectFolder = new UiFolder(aName);

            #region Projects
            try
            {
                TTiming openTimer = new TTiming("Open project " + aName, true);
                IProject project = Project.Open(new Uri(TOpenlabInstance.LocalUrl), Options.UserTicket, selectedProjectId);
                openTimer.Stop();

                TTiming folderTimer = new TTiming("Folder " + aName, false);

                TTiming timer = new TTiming("Get Contents " + aName, true);
                IDirectoryContents<IResultMetadata> resultsDir = project.GetResultsDirectory()?.GetContents();
                timer.Stop();

                IEnumerable<IResultMetadata> allDirSampleInfoList = resultsDir?.Items;
                // Single samples are read only at the project root here; subfolders get theirs
                // when they are first selected.
                LoadFolderSingleSamples(ref projectFolder, allDirSampleInfoList);
                LoadFolderSequences(ref projectFolder, allDirSampleInfoList);

                IReadOnlyCollection<IDirectory<IResultMetadata>> subDirectories = resultsDir?.Subdirectories;
                // A null subdirectory collection throws here and is handled by the catch below.
                foreach (IDirectory<IResultMetadata> subDirectory in subDirectories)
                {
                    UiFolder folder = new UiFolder(subDirectory.Name);
                    LoadDirectoryInfo(ref folder, subDirectory);
                    projectFolder.NewFolder(folder);
                }

                folderTimer.Stop();
            }
            catch (Exception ex)
            {
                FormMain.Instance.AppendText(ex.Message + "\n");
                Console.WriteLine(ex.Message); //// for release
            }
            #endregion

            projectFolder.NodeInfo.IsUpdated = true;
            return projectFolder;
        }

        /// <summary>
        /// Finds the results directory for a path of folder names below the project root, matching
        /// each name exactly. For ["A", "B"] it finds A among the root subdirectories and then asks
        /// GetSubdirectory for B inside A. An empty path, or a name that is not found, gives null.
        /// </summary>
        private IDirectory<IResultMetadata> GetDirectory(IProject aProject, List<string> aFolderPath)
        {
            if (aFolderPath.Count > 0)
            {
                // Gets only sub-directory entries but string base recursive if succeed.
                IDirectoryContents<IResultMetadata> resultsDir = aProject.GetResultsDirectory()?.GetContents();
                List<string> copyPath = new List<string>(aFolderPath);
                string dirName = copyPath[0];
                copyPath.RemoveAt(0);
                foreach (IDirectory<IResultMetadata> directory in resultsDir?.Subdirectories)
                {
                    if (directory.Name == dirName)
                    {
                        return copyPath.Count == 0 ? directory : GetSubdirectory(directory, copyPath);
                    }
                }
                return null;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// For successor folders.
        /// </summary>
        /// <param name="aParentDirectory">Parent directory.</param>
        /// <param name="aFolderPath">Path from Project to the parent directory.</param>
        /// <returns></returns>
        private IDirectory<IResultMetadata> GetSubdirectory(IDirectory<IResultMetadata> aParentDirectory, List<string> aFolderPath)
        {
            // GetDirectory only recurses here with a non-empty remainder, so an empty path is
            // treated as unexpected.
            if (aFolderPath.Count > 0)
            {
                // Gets only sub-directory contains and string base recursive if succeed.
                IDirectoryContents<IResultMetadata> dirContents = aParentDirectory.GetContents();
                List<string> copyPath = new List<string>(aFolderPath);
                string dirName = copyPath[0];
                copyPath.RemoveAt(0);
                foreach (IDirectory<IResultMetadata> subDirectory in dirContents?.Subdirectories)
                {
                    if (subDirectory.Name == dirName)
                    {
                        return copyPath.Count == 0 ? subDirectory : GetSubdirectory(subDirectory, copyPath);
                    }
                }
                return null;
            }
            else
            {
                Debug.Assert(false);
                return null;
            }
        }

        /// <summary>
        /// Recursively mirrors a directory and all its subdirectories into aFolder, adding only
        /// .rslt sequences. The folder's node info stays not updated, so its single samples are
        /// loaded when the folder is selected.
        /// </summary>
        private void LoadDirectoryInfo(ref UiFolder aFolder, IDirectory<IResultMetadata> aSubDirectory)
        {
            TTiming folderTimer = new TTiming("Folder " + aSubDirectory.Name, false);

            TTiming timer = new TTiming("Get Contents " + aSubDirectory.Name, true);
            IDirectoryContents<IResultMetadata> dirContents = aSubDirectory.GetContents();
            timer.Stop();

            LoadFolderSequences(ref aFolder, dirContents?.Items);

            IReadOnlyCollection<IDirectory<IResultMetadata>> subDirectories = dirContents?.Subdirectories;
            foreach (IDirectory<IResultMetadata> subDirectory in subDirectories)
            {
                UiFolder folder = new UiFolder(subDirectory.Name);
                LoadDirectoryInfo(ref folder, subDirectory);
                aFolder.NewFolder(folder);
            }

            folderTimer.Stop();
        }

        /// <summary>
        /// Adds each .rslt entry as a sequence and skips all other entries. An exception, such as a
        /// duplicate name, is logged and stops adding for this folder, keeping the sequences added
        /// before it.
        /// </summary>
        private void LoadFolderSequences(ref UiFolder aFolder, IEnumerable<IResultMetadata> aResultMetadataList)
        {
            try
            {
                if (aResultMetadataList != null)
                {
                    foreach (IResultMetadata metadata in aResultMetadataList)
                    {
                        if (metadata.Name.EndsWith(".rslt"))
                            aFolder.NewSequence(metadata);
                    }
                }
            }
            catch (Exception ex)
            {
                TLogger.Error(ex.Message);
            }
        }

        /// <summary>
        /// Adds the injections of each .sirslt entry to the folder's own list and then marks the
        /// folder updated, even when the list is null or a result failed to load.
        /// </summary>
        private void LoadFolderSingleSamples(ref UiFolder aFolder, IEnumerable<IResultMetadata> aResultMetadataList)
        {
            if (aResultMetadataList != null)
            {
                foreach (IResultMetadata metadata in aResultMetadataList)
                {
                    if (metadata.Name.EndsWith(".sirslt"))
                        aFolder.NewSingleSample(metadata);
                }
            }
            aFolder.NodeInfo.IsUpdated = true;
        }

        /// <summary>
        /// Converts a model folder into a tree node with image 0, subfolders expanded and sequence
        /// nodes using image 1. The model's NodeInfo objects become the node Tags, so later loads
        /// that change those objects show through the tree.
        /// </summary>
        private TreeNode GetTreeNodeFolder(UiFolder aFolder)
        {
            TreeNode node = new TreeNode(aFolder.Name, 0, 0) { Tag = aFolder.NodeInfo };
            foreach (var folder in aFolder.Folders.Values)
            {
                TreeNode treeNode = GetTreeNodeFolder(folder);
                treeNode.Expand();
                node.Nodes.Add(treeNode);
            }
            foreach (var sequence in aFolder.Sequences)
            {
                // SequenceColor comes from UpdateViews and is grey in Folder mode.
                node.Nodes.Add(new TreeNode(sequence.Value.Name, 1, 1) { ForeColor = SequenceColor, Tag = sequence.Value.NodeInfo });
            }

            return node;
        }

        /// <summary>
        /// Collects the folder names from the selected node up to the root project node, without
        /// the root, in top-down order. For root &gt; A &gt; B &gt; Seq it returns ["A", "B"], the
        /// path format used by the model and GetDirectory. A node must be selected.
        /// </summary>
        private List<string> GetSelectedNodePath()
        {
            List<string> folderPath = new List<string>();
            TreeNode selectedNode = treeViewDataSelection.SelectedNode;

            while (selectedNode.Parent != null)
            {
                if (((UiNodeInfo)selectedNode.Tag).Type == NodeType.Folder)
                    folderPath.Insert(0, selectedNode.Text);

                selectedNode = selectedNode.Parent;
            }

            return folderPath;
        }

        /// <summary>
        /// Runs on a worker thread after a node that is not yet loaded is selected. It reopens the
        /// project, reloads that node into CurrentProject, and returns an exception message, or an
        /// empty string on success.
        /// </summary>
        private string LoadNodeContents(List<string> aFolderPath, NodeType aType, string aSequenceName = "")
        {
            // GetProjectInfo has already loaded the root folder, so there is nothing to fetch.
            if (aFolderPath.Count == 0 && aType == NodeType.Folder)
            {
                return "";
            }

            // If the project name is no longer known, nothing is loaded and success is reported.
            if (ProjectsIds.TryGetValue(SelectedProject, out int selectedProjectId))
            {
                try
                {
                    TTiming openTimer = new TTiming("Open project " + SelectedProject, true);
                    IProject project = Project.Open(new Uri(TOpenlabInstance.LocalUrl), Options.UserTicket, selectedProjectId);
                    openTimer.Stop();

                    IDirectory<IResultMetadata> dir = GetDirectory(project, aFolderPath);

                    if (aType == NodeType.Folder)
                    {
                        if (dir != null)
                        {
                            // A new folder object collects the single samples;
                            // UpdateFolderNodeInfo then puts its node info into the model,
                            // replacing the old object, which is why the caller reads the Tag
                            // again afterwards.
                            UiFolder folder = new UiFolder(dir.Name);

                            LoadFolderSingleSamples(ref folder, dir.GetContents().Items);
                            CurrentProject.UpdateFolderNodeInfo(aFolderPath, folder);
                        }
                    }
                    else if (aType == NodeType.Sequence)
                    {
                        IResultMetadata resultMetadata;
                        // For a sequence, a null directory means an empty path, so the sequence
                        // lies in the project root and the root results directory is searched by
                        // its full name.
                        if (dir == null)
                        {
                            dir = project.GetResultsDirectory();
                            resultMetadata = dir?.GetContents().Items.FirstOrDefault(x => x.Name == aSequenceName);
                        }
                        else
                        {
                            resultMetadata = dir.GetContents().Items.FirstOrDefault(x => x.Name == aSequenceName);
                        }
                        CurrentProject.UpdateSequence(aFolderPath, aSequenceName, resultMetadata);
                    }
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }
            }

            return "";
        }

        /// <summary>
        /// Rebuilds the tree from CurrentProject. It runs after a project loads and on every mode
        /// change, so sequence nodes follow the current SequenceColor.
        /// </summary>
        private void FillTreeViewDataSelection()
        {
            treeViewDataSelection.Nodes.Clear();
            if (CurrentProject != null)
            {
                TreeNode node = GetTreeNodeFolder(CurrentProject);
                node.ForeColor = Color.DarkRed;
                node.Expand();
                treeViewDataSelection.Nodes.Add(node);

                if (comboBoxType.SelectedIndex == 2 && treeViewDataSelection.Nodes.Count > 0)
                {
                    //// change to load sample, because loading data is too heavy.
                    treeViewDataSelection.SelectedNode = treeViewDataSelection.Nodes[0];
                }
                treeViewDataSelection.Update();
            }
        }

        /// <summary>
        /// Shows the injections held by the selected node's info; rows come straight from
        /// GetInjectionArray, so their order must match the columns.
        /// </summary>
        private void FillInjectionList()
        {
            listViewInjections.Items.Clear();
            if (treeViewDataSelection.SelectedNode == null)
                return;

            UiNodeInfo nodeInfo = (UiNodeInfo)treeViewDataSelection.SelectedNode.Tag;
            var columnNameArray = listViewInjections.Columns.Cast<ColumnHeader>().Select(x => x.Text).ToArray();

            foreach (var injection in nodeInfo.Injections)
            {
                listViewInjections.Items.Add(new ListViewItem(injection.GetInjectionArray()));
            }
            // Sizing widths by content alone could cut off the headers, so a row holding the
            // header texts makes each width cover its header too.
            listViewInjections.Items.Add(new ListViewItem(columnNameArray));
            listViewInjections.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent); //// "columnNameArray" is temporary solution for autoresizing.
            listViewInjections.Items.RemoveAt(listViewInjections.Items.Count - 1);
        }

        /// <summary>
        /// Export starts disabled and is enabled only when an output directory is entered and the
        /// selection fits the mode: a folder node in mode 0, a sequence node in mode 1, at least
        /// one list row in mode 2. In the tree modes the tree's selection is hidden when the node
        /// is of the wrong kind. Any other index, including -1, throws.
        /// </summary>
        private void UpdateControls()
        {
            buttonExport.Enabled = false;
            if (string.IsNullOrEmpty(textBoxDirectory.Text))
                return;

            if (comboBoxType.SelectedIndex == 0)    // Folder
            {
                if (treeViewDataSelection.SelectedNode != null)
                {
                    if (((UiNodeInfo)treeViewDataSelection.SelectedNode.Tag).Type == NodeType.Folder)
                    {
                        buttonExport.Enabled = true;
                        treeViewDataSelection.HideSelection = false;
                    }
                    else
                    {
                        treeViewDataSelection.HideSelection = true;
                    }
                }
            }
            else if (comboBoxType.SelectedIndex == 1)   // Sequence
            {
                if (treeViewDataSelection.SelectedNode != null)
                {
                    if (((UiNodeInfo)treeViewDataSelection.SelectedNode.Tag).Type == NodeType.Sequence)
                    {
                        buttonExport.Enabled = true;
                        treeViewDataSelection.HideSelection = false;
                    }
                    else
                    {
                        treeViewDataSelection.HideSelection = true;
                    }
                }
            }
            else if (comboBoxType.SelectedIndex == 2)   // Injection
            {
                if (listViewInjections.SelectedItems.Count > 0)
                {
                    buttonExport.Enabled = true;
                }
            }
            else
            {
                throw new ApplicationException("Unexpected behavior");
            }
        }

        /// <summary>
        /// Applies the look of each mode: sequence nodes and the list are greyed where they cannot
        /// be chosen, and the list allows multi-select only in Injections mode. GetTreeNodeFolder
        /// reads SequenceColor, so the tree must be rebuilt afterwards.
        /// </summary>
        private void UpdateViews()
        {
            if (comboBoxType.SelectedIndex == 0)        // Folder
            {
                SequenceColor = Color.LightGray;
                listViewInjections.ForeColor = Color.LightGray;
                listViewInjections.HideSelection = true;
                listViewInjections.MultiSelect = false;
            }
            else if (comboBoxType.SelectedIndex == 1)   // Sequences
            {
                SequenceColor = Color.Black;
                listViewInjections.ForeColor = Color.LightGray;
                listViewInjections.HideSelection = true;
                listViewInjections.MultiSelect = false;
            }
            else if (comboBoxType.SelectedIndex == 2)   // Injections
            {
                SequenceColor = Color.Black;
                listViewInjections.ForeColor = treeViewDataSelection.ForeColor;
                listViewInjections.HideSelection = false;
                listViewInjections.MultiSelect = true;
            }
            else
            {
                throw new ApplicationException("Unexpected behavior");
            }
        }

        #region MULTI_THREAD
        /// <summary>
        /// Called on the UI thread before background loading starts. It disables the project combo
        /// and the tree and shows a marquee bar, and it is paired with retrievingInformationUnlock.
        /// </summary>
        private void retrievingInformationLock()
        {
            comboBoxCurrentProject.Enabled = false;
            treeViewDataSelection.Enabled = false;
            progressBarProjectInfo.Visible = true;
            buttonExport.Enabled = false;

            progressBarProjectInfo.Style = ProgressBarStyle.Marquee;
            progressBarProjectInfo.MarqueeAnimationSpeed = 50;
            labelProjectInfo.Text = "Retrieving information from '" + SelectedProject + "' project";
        }

        /// <summary>
        /// Leaves the export button disabled; UpdateControls decides its state afterwards.
        /// </summary>
        private void retrievingInformationUnlock()
        {
            comboBoxCurrentProject.Enabled = true;
            treeViewDataSelection.Enabled = true;
            progressBarProjectInfo.Visible = false;

            progressBarProjectInfo.Style = ProgressBarStyle.Continuous;
            progressBarProjectInfo.MarqueeAnimationSpeed = 0;
            labelProjectInfo.Text = "";
        }
        #endregion
    }
}
