/*
 * Mirrors a Chromeleon folder tree onto disk, recursing depth-first and giving each folder a
 * directory under its parent's path. Subfolders recurse into Process, sequences go to
 * TSequence.Process and loose injections to TInjection.Process, all sharing the options, the
 * metadata list and the processed list. The returned code is the highest code of any child, so one
 * failing child marks the whole subtree.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Thermo.Chromeleon.Sdk.Interfaces.Data;

namespace chromeleon2mcds.Tornero
{
    internal class TFolder
    {
        internal static int Process(IFolder aFolder, TOptions aOptions, string aFolderDirectoryPath, List<TMetadata> aTorneroMetadata, ref List<string> aProcessedList)
        {
            // Starts at 0 so an empty folder reports success; only its children can raise it.
            var lExitCode = 0;

            // Process Folder
            TLogger.Info(String.Format("Processing folder '{0}'", aFolder.Name));
            TLogger.Interactive("\n");

            var lFolderDirectoryPath = Path.Combine(aFolderDirectoryPath, aFolder.Name);
            TFileSystem.SetupDirectory(lFolderDirectoryPath);
            foreach (var lChild in ((IParentItem)aFolder).Children)
            {
                // Defaults to 2, so a child of an unsupported type still raises the folder's code
                // to 2 after the warning.
                var lExitCodeSource = 2;

                // Process children
                if (lChild is IFolder)
                {
                    lExitCodeSource = Process((IFolder)lChild, aOptions, lFolderDirectoryPath, aTorneroMetadata, ref aProcessedList);
                }
                else if (lChild is ISequence)
                {
                    lExitCodeSource = TSequence.Process((ISequence)lChild, aOptions, lFolderDirectoryPath, ref aTorneroMetadata, ref aProcessedList);
                }
                else if (lChild is IInjection)
                {
                    // Filter
                    if (aOptions.ChromeleonInjectionFilters.Count > 0)
                    {
                        if (!TInjection.FilterByName((IInjection)lChild, aOptions.ChromeleonInjectionFilters))
                        {
                            TLogger.Info(String.Format("Injection '{0}' does not match the filter", lChild.Name));
                            // Skipping here also skips the exit-code comparison, so filtered-out
                            // injections never affect the result.
                            continue;
                        }
                    }

                    var lSequenceMetadata = new List<TMetadata>() { };
                    // A loose injection has no sequence, so it gets an empty throwaway sequence
                    // metadata list and "None" in place of a sequence value.
                    var lProcessedInjection = TInjection.Process((IInjection)lChild, lFolderDirectoryPath, ref aTorneroMetadata, "None", ref lSequenceMetadata);
                    if (!String.IsNullOrEmpty(lProcessedInjection))
                    {
                        // Entries are appended in pairs: the injection's result string, then the
                        // directory it was written to.
                        aProcessedList.Add(lProcessedInjection);
                        aProcessedList.Add(lFolderDirectoryPath);
                        lExitCodeSource = 0;
                    }
                    else
                    {
                        lExitCodeSource = 2;
                    }
                }
                else
                {
                    TLogger.Warn(String.Format("Unsupported type: {0} ({1})", lChild.Name, lChild.GetType()));
                }

                // Compare for ExitCode
                if (lExitCode < lExitCodeSource)
                {
                    lExitCode = lExitCodeSource;
                }
            }
            TLogger.Info(String.Format("Folder '{0}' processed", aFolder.Name));
            TLogger.Interactive("\n");

            return lExitCode;
        }
    }
}
