/*
 * Defines the in-memory model behind the selection form: a tree of folders, each holding child
 * folders keyed by name and sequences keyed by full result name, with every folder and sequence
 * carrying a node-info object that is stored as the Tag of its tree node. Node infos start with
 * IsUpdated false and an empty injection list. The loaders fill the list from the OpenLab result
 * API and then set the flag, so the form knows which nodes still need fetching. Recursive folder
 * methods take a path of folder names relative to the folder they are called on, copying it and
 * stripping the first name at each level, so the caller's list is left unchanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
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
        /// Kind of tree node.
        /// </summary>
        private enum NodeType
        {
            /// <summary>
            /// Undefined is the zero value; the shown code only creates Folder and Sequence node
            /// infos.
            /// </summary>
            Undefined = 0,
            Folder = 1,
            Sequence = 2,
        }

        /// <summary>
        /// Contains node information for tree node.
        /// </summary>
        private class UiNodeInfo
        {
            #region Properties
            /// <summary>
            /// For a sequence this is the full result name including its .rslt extension, which is
            /// both the key into the parent folder's Sequences map and the name looked up when its
            /// injections are loaded; folders leave it empty.
            /// </summary>
            internal string NameExt { get; private set; }

            internal NodeType Type { get; private set; }

            /// <summary>
            /// Rows shown in the injection list when this node is selected: a folder's
            /// single-sample results, or the injections of a sequence's samples.
            /// </summary>
            internal List<UiInjection> Injections { get; private set; }

            /// <summary>
            /// Stays false until the node's injections have been fetched; while it is false, the
            /// tree's selection handler loads the node on demand.
            /// </summary>
            internal bool IsUpdated { get; set; }
            #endregion

            internal UiNodeInfo(NodeType aType, string aName = "")
            {
                NameExt = aName;
                Type = aType;
                Injections = new List<UiInjection>();
                IsUpdated = false;
            }
        }

        /// <summary>
        /// Contains injection information for list view.
        /// </summary>
        private class UiInjection
        {
            #region Properties
            private string DataFile { get; set; }

            private string SampleName { get; set; }

            private string Description { get; set; }

            private int OrderNo { get; set; }

            private int InjectionNumber { get; set; }

            private string Vial { get; set; }

            private string AcquisitionTime { get; set; }

            private string SequenceName { get; set; }
            #endregion

            /// <summary>
            /// Flattens one injection and its sample into display strings; aNumber is the 1-based
            /// position of the injection within its sample, supplied by the caller's counter.
            /// </summary>
            internal UiInjection(IInjection aInjection, ISample aSample, int aNumber, string aSequenceName)
            {
                DataFile = aInjection.Name;
                SampleName = aSample.Name;
                Description = aSample.Description;
                OrderNo = aSample.OrderNumber;
                InjectionNumber = aNumber;
                Vial = aSample.Location.FullLocation;
                AcquisitionTime = aInjection.Acquisition.Timestamp.ToString();
                // Strips the extension only from .rslt names: "Run1.rslt" becomes "Run1", and
                // "a.b.rslt" becomes "a.b" because only the part from the last dot is cut. The
                // empty name passed for single samples stays empty.
                SequenceName = aSequenceName.EndsWith(".rslt") ? aSequenceName.Remove(aSequenceName.LastIndexOf('.')) : aSequenceName;
            }

            /// <summary>
            /// The order matches the list view columns: sample name, data file, description, order
            /// number, injection number, vial, time and sequence. The export handler reads the data
            /// file from index 1.
            /// </summary>
            internal string[] GetInjectionArray()
            {
                return new[]
                {
                    SampleName,
                    DataFile,
                    Description,
                    OrderNo.ToString(),
                    InjectionNumber.ToString(),
                    Vial,
                    AcquisitionTime,
                    SequenceName
                };
            }
        }

        private class UiSequence
        {
            #region Properties
            internal string Name { get; private set; }

            internal UiNodeInfo NodeInfo { get; private set; }
            #endregion

            /// <summary>
            /// Name is the display text for the tree node, while NodeInfo keeps the full name, so
            /// lookups by the dictionary key still work after the extension is removed.
            /// </summary>
            internal UiSequence(IResultMetadata aResultMetadata)
            {
                string fullName = aResultMetadata.Name;
                Name = fullName.EndsWith(".rslt") ? fullName.Remove(fullName.LastIndexOf('.')) : fullName;
                NodeInfo = new UiNodeInfo(NodeType.Sequence, fullName);
            }

            /// <summary>
            /// Loads the injections of the latest result version, the last item GetVersions
            /// returns, into NodeInfo and marks it updated. Any exception is logged and leaves
            /// IsUpdated false, so a later selection tries again.
            /// </summary>
            internal void GetInjections(IResultMetadata aResultMetadata)
            {
                try
                {
                    // A reload after an earlier error starts from an empty list.
                    NodeInfo.Injections.Clear();
                    TTiming totalTimer = new TTiming("New Sample " + aResultMetadata.Name, false);
                    TTiming timer = new TTiming("Get Samples @" + aResultMetadata.Name, true);
                    IResultVersion resultVersion = aResultMetadata?.GetVersions()?.Last();
                    IReadOnlyCollection<ISample> samples = resultVersion?.GetResult()?.GetSamples();
                    timer.Stop();

                    // A null sample collection from the null-conditional chain above throws here
                    // and is handled by the catch below.
                    foreach (ISample sample in samples)
                    {
                        IReadOnlyCollection<IInjection> injections = sample.GetInjections();

                        // Numbering restarts at 1 for each sample, so a sample with three
                        // injections yields 1, 2 and 3.
                        int number = 0;
                        foreach (IInjection injection in injections)
                        {
                            NodeInfo.Injections.Add(new UiInjection(injection, sample, ++number, Name));
                        }
                    }
                    NodeInfo.IsUpdated = true;
                    totalTimer.Stop();
                }
                catch (Exception ex)
                {
                    TLogger.Error(ex.Message);
                }
            }
        }

        /// <summary>
        /// Folder node of the project tree; the project itself is the root instance, named after
        /// the project.
        /// </summary>
        private class UiFolder
        {
            #region Properties
            internal string Name { get; private set; }

            internal Dictionary<string, UiFolder> Folders { get; private set; } // folders into this

            internal Dictionary<string, UiSequence> Sequences { get; private set; }

            internal UiNodeInfo NodeInfo { get; private set; }
            #endregion

            internal UiFolder(string aName)
            {
                Name = aName;
                Sequences = new Dictionary<string, UiSequence>();
                Folders = new Dictionary<string, UiFolder>();
                NodeInfo = new UiNodeInfo(NodeType.Folder);
            }

            /// <summary>
            /// Empties only the sequence map; child folders and the node info are left as they are.
            /// </summary>
            internal void Clear()
            {
                Sequences.Clear();
            }

            /// <summary>
            /// Dictionary.Add throws ArgumentException if a folder with the same name is already
            /// present.
            /// </summary>
            internal void NewFolder(UiFolder aFolder)
            {
                Folders.Add(aFolder.Name, aFolder);
            }

            /// <summary>
            /// Keyed by the full result name including its extension; a duplicate name throws
            /// ArgumentException.
            /// </summary>
            internal void NewSequence(IResultMetadata aSequence)
            {
                Sequences.Add(aSequence.Name, new UiSequence(aSequence));
            }

            /// <summary>
            /// Appends the injections of a single-sample result directly to this folder's own list,
            /// with an empty sequence name. Errors are logged with the result name and caught here,
            /// so the caller's loop over the folder goes on.
            /// </summary>
            internal void NewSingleSample(IResultMetadata aSingleSample)
            {
                try
                {
                    TTiming totalTimer = new TTiming("New Single Sample " + aSingleSample.Name, false);
                    TTiming timer = new TTiming("Get Samples @" + aSingleSample.Name, true);
                    IResultVersion resultVersion = aSingleSample?.GetVersions()?.Last();
                    IReadOnlyCollection<ISample> samples = resultVersion?.GetResult()?.GetSamples();
                    timer.Stop();

                    foreach (ISample sample in samples)
                    {
                        TTiming injectionsTimer = new TTiming("Get Injections @" + aSingleSample.Name, true);
                        IReadOnlyCollection<IInjection> injections = sample.GetInjections();
                        injectionsTimer.Stop();

                        int number = 0;
                        foreach (IInjection injection in injections)
                        {
                            NodeInfo.Injections.Add(new UiInjection(injection, sample, ++number, ""));
                        }
                        NodeInfo.IsUpdated = true;
                    }
                    totalTimer.Stop();
                }
                catch (Exception ex)
                {
                    TLogger.Error(aSingleSample.Name + ": " + ex.Message);
                }
            }

            /// <summary>
            /// Replaces the node info of the descendant folder at aFolderPath with the freshly
            /// loaded one from aUiFolder. For ["A", "B"] it recurses into Folders["A"] with ["B"],
            /// which then sets its Folders["B"].NodeInfo. A name missing from Folders throws
            /// KeyNotFoundException.
            /// </summary>
            internal void UpdateFolderNodeInfo(List<string> aFolderPath, UiFolder aUiFolder)
            {
                Debug.Assert(aFolderPath.Count > 0);    //// for DEBUG
                if (aFolderPath.Count <= 0)             //// for RELEASE
                    return;

                string name = aFolderPath[0];
                if (aFolderPath.Count == 1)
                {
                    Folders[name].NodeInfo = aUiFolder.NodeInfo;
                }
                else
                {
                    List<string> folderPath = new List<string>(aFolderPath);
                    folderPath.RemoveAt(0);
                    Folders[name].UpdateFolderNodeInfo(folderPath, aUiFolder);
                }
            }

            /// <summary>
            /// Walks down the same way to the folder holding the sequence, then has that sequence
            /// reload its injections; an empty path means the sequence sits directly in this
            /// folder.
            /// </summary>
            internal void UpdateSequence(List<string> aFolderPath, string aSequenceName, IResultMetadata aResultMetadata)
            {
                if (aFolderPath.Count > 0)
                {
                    List<string> folderPath = new List<string>(aFolderPath);
                    string name = folderPath[0];
                    folderPath.RemoveAt(0);

                    Folders[name].UpdateSequence(folderPath, aSequenceName, aResultMetadata);
                }
                else
                {
                    Sequences[aSequenceName].GetInjections(aResultMetadata);
                }
            }

            /// <summary>
            /// Returns the node info at the path: the folder's own when aSequenceName is empty,
            /// otherwise the named sequence's, looked up by its full name with extension.
            /// </summary>
            internal UiNodeInfo GetNodeInfo(List<string> aFolderPath, string aSequenceName)
            {
                if (aFolderPath.Count > 0)
                {
                    List<string> folderPath = new List<string>(aFolderPath);
                    string name = folderPath[0];
                    folderPath.RemoveAt(0);
                    return Folders[name].GetNodeInfo(folderPath, aSequenceName);
                }
                else
                {
                    return string.IsNullOrEmpty(aSequenceName) ? NodeInfo : Sequences[aSequenceName].NodeInfo;
                }
            }
        }
    }
}
