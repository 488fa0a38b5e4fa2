/*
 * Resolves a Chromeleon item URI, mirrors its folder and sequence ancestry as directories under
 * the base path, and dispatches the item to the folder, sequence or injection processor. Its own
 * failures return 2, while folder and sequence results pass through unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Thermo.Chromeleon.Sdk.Common;
using Thermo.Chromeleon.Sdk.Interfaces.Data;

namespace chromeleon2mcds.Tornero
{
    internal class TDataSet
    {
        /// <summary>
        /// A malformed aUrl makes the Uri constructor throw rather than return 2. Unsupported types
        /// and failed lookups return early, so the "processed" message is logged only for folders,
        /// sequences and injections.
        /// </summary>
        internal static int Process (string aUrl, TOptions aOptions, ref List<TMetadata> aTorneroMetadata, ref List<string> aProcessedTornero)
        {
            int result = 0;
            TLogger.Info ("Processing URI '" + aUrl + "'");
            TLogger.Interactive ("\n");
            // get item
            if (CmSdk.GetItemFactory ().TryGetItem<IDataItem> (new Uri (aUrl), out var dataItem))
            {
                // data set could have changed since last time we asked
                dataItem.Reload ();

                // create parents folders if needed
                string parentsPath = CreateParentsPath (dataItem, aOptions.BaseDirectoryPath);

                // if folder
                if (dataItem is IFolder folder)
                {
                    result = TFolder.Process (folder, aOptions, parentsPath, aTorneroMetadata, ref aProcessedTornero);
                }
                // if sequence
                else if (dataItem is ISequence sequence)
                {
                    result = TSequence.Process (sequence, aOptions, parentsPath, ref aTorneroMetadata, ref aProcessedTornero);
                }
                // if injection
                else if (dataItem is IInjection injection)
                {
                    // A lone injection has no sequence context, so it gets an empty sequence
                    // metadata list and the name "None".
                    var sequenceMetadatas = new List<TMetadata> ();
                    string injectionProcessedMcd = TInjection.Process (injection, parentsPath, ref aTorneroMetadata, "None", ref sequenceMetadatas);

                    if (! string.IsNullOrEmpty (injectionProcessedMcd))
                    {
                        // The output file and its containing directory are both recorded; an empty
                        // name from the injection processor counts as failure.
                        aProcessedTornero.Add (injectionProcessedMcd);
                        aProcessedTornero.Add (parentsPath);
                    }
                    else
                    {
                        result = 2;
                    }
                }
                // if other
                else
                {
                    TLogger.Warn (String.Format ("Unsupported type: {0} ({1})", dataItem.Name, dataItem.GetType ()));
                    return 2;
                }

                TLogger.Info ("URI '" + aUrl + "' processed");
            }
            // unable to get item from url
            else
            {
                TLogger.Error ("Unable to get '" + aUrl + "'");
                return 2;
            }

            return result;
        }

        /// <summary>
        /// Walks up while the parent is a folder or sequence, then creates each directory from the
        /// outermost down. For example, folder A holding sequence S pushes S, then A, and pops to
        /// base/A and then base/A/S, which is returned. The base directory itself is not created
        /// here.
        /// </summary>
        private static string CreateParentsPath (IDataItem dataItem, string baseDirectoryPath)
        {
            var subfolderPaths = new Stack<string> ();
            IParentItem parent = dataItem.Parent;
            while ((parent is IFolder) || (parent is ISequence))
            {
                subfolderPaths.Push (((IDataItem) parent).Name);
                parent = ((IDataItem) parent).Parent;
            }

            string parentsPath = baseDirectoryPath;
            while (subfolderPaths.Count > 0)
            {
                parentsPath = Path.Combine (parentsPath, subfolderPaths.Pop ());
                TFileSystem.SetupDirectory (parentsPath);
            }
            return parentsPath;
        }
    }
}
