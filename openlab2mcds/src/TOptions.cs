/*
 * Holds the run settings built from three option groups: authentication, file system and OpenLab
 * filter. Setup gives every string "" and every list an empty instance, so later code can read
 * them without null checks; the constructor then copies only the values that were supplied.
 * Configure must run before TOpenlabInstance.RunAsync, which refuses to start while ErrorMessages
 * is non-empty. Interactive and Overwrite are static, so each constructor call changes them for
 * the whole program.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace openlab2mcds
{
    internal class TOptions
    {
        internal class OptAuthentication
        {
            internal string User { get; set; }
            internal string Key { get; set; }
        }

        internal class OptFileSystem
        {
            internal bool Overwrite { get; set; }
            internal string Folder { get; set; }
            internal string LogFile { get; set; }
            internal string ExchangeFile { get; set; }
        }

        internal class OptOpenlabFilter
        {
            internal string Project { get; set; }
            internal string Folders { get; set; }
            internal string Sequences { get; set; }
            internal string InjectionRegexs { get; set; }
            internal string VialList { get; set; }
        }

        /// <summary>
        /// Static and read by TLogger.ReplaceLine, TLogger.Interactive and the run metadata; it
        /// stays true until a constructor sets it.
        /// </summary>
        internal static bool Interactive = true;
        internal static bool Overwrite = false;

        internal string UserName;
        internal string Password;
        internal string UserTicket;
        internal string BaseDirectoryPath;
        internal string ExchangeFile;
        internal string LogFilename;

        internal string ProjectName;
        internal List<string> FolderPath;
        internal List<string> SequenceList;
        internal List<string> InjectionRegexList;
        internal List<string> InjectionList;
        internal List<string> ErrorMessages;

        internal bool IsOnlyTest;

        internal TOptions()
        {
            Setup();
        }

        internal TOptions(bool aTest, bool aBatch, OptFileSystem aFileSystem, OptAuthentication aAuthentication, OptOpenlabFilter aFilter)
        {
            Setup();
            IsOnlyTest = aTest;
            // A test-only run sets Interactive to false, whatever aBatch says.
            if (IsOnlyTest)
            {
                Interactive = !IsOnlyTest;
            }
            else
            {
                Interactive = !aBatch;
                Overwrite = aFileSystem.Overwrite;
                if (aFileSystem.Folder != null)
                    BaseDirectoryPath = aFileSystem.Folder;
                if (aFileSystem.LogFile != null)
                    LogFilename = aFileSystem.LogFile;
                if (aFileSystem.ExchangeFile != null)
                    ExchangeFile = aFileSystem.ExchangeFile;

                if (aAuthentication.User != null)
                    UserName = aAuthentication.User;
                if (aAuthentication.Key != null)
                    Password = aAuthentication.Key;

                if (aFilter.Project != null)
                    ProjectName = aFilter.Project;
                // Filter values are split on '|'. For example, Folders "A|B" gives ["A","B"],
                // which RunAsync walks as nested folders.
                if (aFilter.Folders != null)
                    FolderPath = new List<string>(aFilter.Folders.Split('|'));
                if (aFilter.Sequences != null)
                    SequenceList = new List<string>(aFilter.Sequences.Split('|'));
                if (aFilter.InjectionRegexs != null)
                    InjectionRegexList = new List<string>(aFilter.InjectionRegexs.Split('|'));
                if (aFilter.VialList != null)
                    InjectionList = new List<string>(aFilter.VialList.Split('|'));
            }
        }

        private void Setup()
        {
            UserName = "";
            Password = "";
            UserTicket = "";
            BaseDirectoryPath = "";
            ExchangeFile = "";
            LogFilename = "";

            ProjectName = "";
            FolderPath = new List<string>();
            SequenceList = new List<string>();
            InjectionList = new List<string>();
            InjectionRegexList = new List<string>();
            ErrorMessages = new List<string>();

            IsOnlyTest = false;
        }

        internal void Configure()
        {
            // Remove drops only the first empty entry. For example, VialList "" splits to [""],
            // becomes empty and records an error, while "V1|" gives ["V1"] and no error.
            if (InjectionList.Contains(""))
            {
                InjectionList.Remove("");
                if (InjectionList.Count == 0)
                    ErrorMessages.Add("An empty injection name is not allowed");
            }

            // Batch runs need both an output directory and a project name, and each missing value
            // adds its own message.
            if (!Interactive && string.IsNullOrEmpty(BaseDirectoryPath))
                ErrorMessages.Add("Non-interactive mode requires a directory name");
            if (!Interactive && string.IsNullOrEmpty(ProjectName))
                ErrorMessages.Add("Non-interactive mode requires a project name (-p).");
        }
    }
}
