/*
 * Holds the run settings built from the three command-line option bags. It splits '|'-joined
 * strings into lists and replaces absent values with empty strings or empty lists. Interactive and
 * Overwrite are static, so the most recently constructed instance sets them for the whole process.
 */
using System.Collections.Generic;
using System.Linq;

namespace chromeleon2mcds
{
  internal class TOptions
  {
    /// <summary>
    /// Both fields are process-wide. Each construction overwrites Interactive, and it overwrites
    /// Overwrite too, except in test mode, which leaves Overwrite as it was.
    /// </summary>
    internal static bool Interactive = true;
    internal static bool Overwrite = false;

    internal class OptAuthentication
    {
      internal string UserName { get; set; }
      internal string Password { get; set; }
    }

    internal class OptFileSystem
    {
      internal bool Overwrite { get; set; }
      internal string Folder { get; set; }
      internal string LogFile { get; set; }
      internal string ExchangeFile { get; set; }
    }

    internal class OptChromeleonFilter
    {
      internal string DataVault { get; set; }
      internal string Paths { get; set; }
      internal string InjectionFilters { get; set; }
    }
    
    internal bool IsOnlyTest;
    internal string UserName;
    internal string Password;
    internal string BaseDirectoryPath;
    internal string ExchangeFile;
    internal string LogFilename;
    internal List<string> ChromeleonUris;
    internal string ChromeleonDataVault;
    internal List<string> ChromeleonPaths;
    internal List<string> ChromeleonInjectionFilters;
    internal List<string> ErrorMessages;

    internal TOptions(
      bool aTest,
      bool aBatch,
      OptFileSystem aFileSystem,
      OptAuthentication aAuthentication,
      OptChromeleonFilter aChromeleonFilter)
    {
      UserName = "";
      Password = "";
      ChromeleonUris = new List<string>();
      ChromeleonDataVault = "";
      ChromeleonPaths = new List<string>();
      ChromeleonInjectionFilters = new List<string>();
      BaseDirectoryPath = "";
      ExchangeFile = "";
      LogFilename = "";
      ErrorMessages = new List<string>();

      IsOnlyTest = aTest;
      // Test mode returns early. Interactive is forced to false and every other field keeps its
      // empty default, so the option bags are never read.
      if (IsOnlyTest)
      {
        Interactive = !IsOnlyTest;
        return;
      }
      Interactive = !aBatch;
      Overwrite = aFileSystem.Overwrite;

      if (aFileSystem.Folder != null)
      {
        BaseDirectoryPath = aFileSystem.Folder;
      }
      if (aFileSystem.LogFile != null) {
        LogFilename = aFileSystem.LogFile;
      }
      if (aFileSystem.ExchangeFile != null)
      {
        ExchangeFile = aFileSystem.ExchangeFile;
      }
      if (aAuthentication.UserName != null) {
        UserName = aAuthentication.UserName;
      }
      if (aAuthentication.Password != null) {
        Password = aAuthentication.Password;
      }
      if (aChromeleonFilter.DataVault != null) {
        ChromeleonDataVault = aChromeleonFilter.DataVault;
      }
      if (aChromeleonFilter.Paths != null) {
        // Split keeps empty pieces. 'A|B' gives two entries, 'A||B' gives three with an empty
        // middle one, and an empty string gives one empty entry.
        ChromeleonPaths = aChromeleonFilter.Paths.Split('|').ToList();
      }
      if (aChromeleonFilter.InjectionFilters != null) {
        ChromeleonInjectionFilters = aChromeleonFilter.InjectionFilters.Split('|').ToList();
      }
    }
  }
}
