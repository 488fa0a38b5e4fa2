namespace openlab2mcds.Tornero;

using System.IO;
using System.Collections.Generic;
using System.Linq;

using Agilent.OpenLab.DataAnalysis.Api;
using Agilent.OpenLab.DataAnalysis.Api.Client;

internal class TFolder
{
	/// <summary>
	/// Analyzes the given directory, containing sequences, single samples and possibly subfolders.
	/// </summary>
	/// <param name="aResultsDirectory">(<see cref="IDirectory{IResultMetadata}"/>) Directory to process.</param>
	/// <param name="aDirectoryPath">(<see langword="string"/>) The directory path to write the current sequence into.</param>
	/// <param name="aOptions">(<see cref="TOptions"/>) Contains miscellaneous options.</param>
	/// <param name="aTorneroMetadata">(<see cref="List{TMetadata}}"/>) The TORNERO metadata contained in the inherited folder.</param>
	/// <param name="aProcessedList">(<see cref="List{string}"/>) The list containing the implicit paths of all processed paths until now.</param>
	/// <returns>(<see langword="int"/>) The highest exit code of either the subsequent directory processors or the error code encountered here.</returns>
	internal static int Process(IDirectory<IResultMetadata> aResultsDirectory, string aDirectoryPath, TOptions aOptions,
		List<TMetadata> aTorneroMetadata, ref List<string> aProcessedList)
	{
		var exitCode = (int)ExitCode.ExitSuccess;
		var loadAll = false;
		var noSequences = true;

		// If no sequences were specified, implicitly the whole directory is taken as the sequence batch.
		var workingInput = new List<string>(aOptions.SequenceList);
		TLogger.Interactive("\n");
		TLogger.Info($"Processing directory '{aResultsDirectory.Name}'...");
		TLogger.Interactive("\n");
		var dirContent = aResultsDirectory?.GetContents();
		IReadOnlyCollection<IResultMetadata> items = dirContent?.Items;
		// Sequences are discovered only when none were specified; then this folder's subfolders
		// are also walked.
		if (workingInput.Count == 0)
		{
			loadAll = true;
			var sirsltExists = false;
			foreach (var item in items)
            {
                switch (item.Name)
                {
	                // A sequence is identified by the result name without its last extension, e.g.
	                // "Run1.rslt" gives "Run1".
	                case var resultName when resultName.EndsWith(".rslt"):
		                workingInput.Add(resultName.Remove(resultName.LastIndexOf('.')));
		                break;
	                // The empty string stands for the single sample results, and the flag keeps it
	                // from being added twice.
	                case var resultName when !sirsltExists && resultName.EndsWith(".sirslt"):
		                //Add an empty identifier in case the Single Sample Results are to be Processed (those end with sirslt)...
		                workingInput.Add("");
		                // ...and don't process further because there can only be one single sample result folder within the folder
		                sirsltExists = true;
		                break;
                }
            }
		}
		if (workingInput.Count == 0)
        {
			// No Sequence/SingleSample Folders/Files (or not specified) found
			TLogger.Info("No sequences or single samples were found in folder '" + aResultsDirectory.Name + "'.");
		}
		else
		{
			noSequences = false;

			foreach (var currentSequence in workingInput)
			{
				var timer = new TTiming("Sequence process", false);

				// Process each sequence
				var sequenceExitCode = TSequence.Process(items, currentSequence, 1, aOptions,
					aDirectoryPath, aTorneroMetadata, ref aProcessedList);

				// The highest exit code across all sequences is kept.
				if (exitCode < sequenceExitCode) exitCode = sequenceExitCode;

				timer.StopAndLog();
			}
		}

		// Recursively process subfolders (only when no sequences were specified)...
		if (loadAll)
		{
			foreach (var subDirResult in aResultsDirectory?.GetContents()?.Subdirectories)
			{
				// Any subfolder counts as content, so a folder holding only subfolders is not
				// reported as empty.
				noSequences = false;

				var torneroInheritedSubdirectoryName = Path.Combine(aDirectoryPath, subDirResult.Name);

				// Create the target TORNERO-related directory in the current working directory
				TFileSystem.SetupDirectory(torneroInheritedSubdirectoryName);

				// Only the first "Subdirectory" entry is read to build the nested path from its
				// value.
				var prevDirMeta = aTorneroMetadata
					.Where(x => x.Key == "Subdirectory")
					.FirstOrDefault();
				// Each subfolder gets its own copy of the list, with one "Subdirectory" entry.
				var subDirMeta = aTorneroMetadata.Where(x => x.Key != "Subdirectory").ToList();

				if(prevDirMeta != null)
					TBase.AddMetadata(ref subDirMeta, "Subdirectory", Path.Combine(prevDirMeta.Value, subDirResult.Name));
				else
					TBase.AddMetadata(ref subDirMeta, "Subdirectory", subDirResult.Name);

				// Call yourself again on the subfolder
				var subDirExitCode = Process(subDirResult, torneroInheritedSubdirectoryName, aOptions, subDirMeta, ref aProcessedList);

				if (exitCode < subDirExitCode) exitCode = subDirExitCode;
			}
		}

		if (noSequences)
        {
			TLogger.Error("No folders, sequences or single samples were found.");
			// Overwrites any higher code collected earlier with ExitNoTarget.
			exitCode = (int)ExitCode.ExitNoTarget;
		}
		else
		{
			TLogger.Info("Directory '" + aResultsDirectory.Name + "' processed");
			TLogger.Interactive("\n");
		}

		return exitCode;
	}
}
