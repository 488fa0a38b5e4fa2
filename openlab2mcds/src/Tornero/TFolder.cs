/*
 * Walks one results folder recursively and hands each sequence in it to the sequence exporter.
 * When the options list no sequences, names are gathered from the folder's results. Each subfolder
 * is then processed too, with a matching output directory and its own copy of the metadata
 * carrying a Subdirectory path. The return value is the largest error code seen across the folder
 * and its subfolders. When nothing could be processed, an invalid-parameter code is returned
 * instead.
 */
using Agilent.OpenLab.Framework.DataAccess.CoreTypes;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace openlab2mcds.Tornero
{
    internal class TFolder
    {
        internal static int Process(
                OLResultsDirectory aResultsDirectory,
                OLResultsFolderContents aResultsDirectoryContents,
                string aDirectoryPath,
                TOptions aOptions,
                List<TMetadata> aTorneroMetadata,
                ref List<string> aProcessedList
            )
        {
            int result = (int)TMCDSError.ERROR_OK;
            bool loadAll = false;
            bool noOutputTaskFound = true;
            // Copied so that names found below are not added to the options' own list.
            List<string> sequenceNames = new List<string>(aOptions.SequenceList);
            var apiService = TOpenlabInstance.GetDAApiService();

            TLogger.Interactive("\n");
            TLogger.Info($"Processing directory '{aResultsDirectory.Name}'...");
            TLogger.Interactive("\n");

            List<OLResultMetadata> resultList = aResultsDirectoryContents.Results;

            if (sequenceNames.Count == 0)
            {
                loadAll = true;
                bool hasSingleInjection = false;

                foreach (OLResultMetadata resultMetadata in resultList)
                {
                    // A sequence result such as 'Run1.rslt' yields 'Run1'. However many .sirslt
                    // results there are, they add only one empty-name entry.
                    if (resultMetadata.Name.EndsWith(".rslt"))
                        sequenceNames.Add(resultMetadata.Name.Remove(resultMetadata.Name.LastIndexOf('.')));
                    else if (!hasSingleInjection && resultMetadata.Name.EndsWith(".sirslt"))
                    {
                        sequenceNames.Add(string.Empty);
                        hasSingleInjection = true;
                    }
                }
            }

            if (sequenceNames.Count == 0)
            {
                TLogger.Info($"No sequences or single samples were found in folder '{aResultsDirectory.Name}'.");
            }
            else
            {
                noOutputTaskFound = false;
                foreach (string sequenceName in sequenceNames)
                {
                    var seqtiming = new TTiming("Sequence process");
                    int fileResult = TSequence.Process(resultList, sequenceName, 1, aOptions, aDirectoryPath, aTorneroMetadata, ref aProcessedList);
                    // Keeps the highest code, so ERROR_OK survives only if no call returns a
                    // larger one.
                    if (result < fileResult) result = fileResult;
                    seqtiming.StopAndLog();
                }
            }

            // Subfolders are visited only when sequence names were collected automatically; an
            // explicit sequence list limits the export to this folder.
            if (loadAll)
            {
                foreach (OLSubfolder subDirectory in aResultsDirectoryContents.Subfolders)
                {
                    noOutputTaskFound = false;
                    string newDirectoryPath = Path.Combine(aDirectoryPath, subDirectory.Name);
                    TFileSystem.SetupDirectory(newDirectoryPath);

                    var parentSubdirectory = aTorneroMetadata.FirstOrDefault(m => (m.Key == "Subdirectory"));
                    // Every entry except an existing Subdirectory one is copied into a new list,
                    // so the caller's list stays unchanged.
                    var subMetadata = aTorneroMetadata.Where(m => m.Key != "Subdirectory").ToList();
                    if (parentSubdirectory != null)
                    {
                        // Each subfolder gets its own copy of the list, with one subdirectory
                        // entry: the parent's value joined with the subfolder's name.
                        TBase.AddMetadata(ref subMetadata, "Subdirectory", Path.Combine(parentSubdirectory.Value, subDirectory.Name), false);
                    }
                    else
                    {
                        TBase.AddMetadata(ref subMetadata, "Subdirectory", subDirectory.Name, false);
                    }

                    // The cast throws an InvalidCastException if the subfolder object is not a
                    // results directory.
                    OLResultsDirectory newDirectory = (OLResultsDirectory)subDirectory;
                    var newDirectoryContents = apiService.GetResultsFolderContentsAsync(newDirectory.Path).GetAwaiter().GetResult();
                    int fileResult = TFolder.Process(newDirectory, newDirectoryContents, newDirectoryPath, aOptions, subMetadata, ref aProcessedList);
                    if (result < fileResult) result = fileResult;
                }
            }

            // This is true only when there were no sequence names and no subfolder was visited;
            // the accumulated result is then replaced by the invalid-parameter code.
            if (noOutputTaskFound)
            {
                TLogger.Error("No folders, sequences or single samples were found.");
                return (int)TMCDSError.ERROR_INVALIDPARAMETER;
            }
            else
            {
                TLogger.Info($"Directory '{aResultsDirectory.Name}' processed");
                TLogger.Interactive("\n");
            }
            return result;
        }
    }
}
