using System.Collections.Generic;
using System.IO;

namespace empower2mcds.Tornero
{
#if DEBUG
    internal class TDataSet
#else
    /// <summary>
    /// Represents the TDataSet class of the empower2mcds application.
    /// </summary>
    internal class TDataSet
#endif
    {
        /// <summary>
        /// Processes the specified a project tree.
        /// </summary>
        /// <param name="projectTree">a project tree.</param>
        /// <param name="aInjectionIds">a injection ids.</param>
        /// <param name="aOptions">a aoptions.</param>
        /// <param name="aTorneroMetadata">a TorneRo Metadata.</param>
        /// <param name="aProcessedList">a processed list.</param>
        /// <returns></returns>
        internal static int Process(TProject projectTree, List<int> aInjectionIds, TOptions aOptions, List<TMetadata> aTorneroMetadata, ref List<string> aProcessedList)
        {
            TLogger.Info("Processing data set...");
            string projectDirectory = Path.Combine(aOptions.FolderPath, string.Join("\\", aOptions.SelectedProjectPath));
            TFileSystem.SetupDirectory(projectDirectory);
            TLogger.Debug("Project directory is " + projectDirectory);
            TProject project = projectTree.Find(aOptions.SelectedProjectPath);
            if (string.IsNullOrEmpty(project.Name))
            {
                TLogger.Error("Unable to find " + string.Join("\\", aOptions.SelectedProjectPath) + " project in the Empower database");
                return -1;
            }
            int result = project.Process(aInjectionIds, aOptions, projectDirectory, aTorneroMetadata, ref aProcessedList);
            TLogger.Info("Data set has been processed successfully");
            return result;
        }
    }
}
