using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace chromeleon2mcds
{
  internal class TExchange
  {
    private static string GetQuotedText(string aText)
    {
      return "\"" + aText + "\"";
    }

    /// <summary>
    /// Writes the JSON by hand with no escaping, so a quote or backslash in a value reaches the
    /// file as is; backslashes in paths are turned into '/'. Nothing is written when no exchange
    /// file is named.
    /// </summary>
    internal static void GenerateExchangeFile(string aFile, string aPath, List<string> aProcessedList)
    {
      if (string.IsNullOrEmpty(aFile))
      {
        return;
      }

      List<string> lCommonDeepestDirectory = new List<string>();
      bool lIsVirgin = true;
      // FileMode.Create replaces any earlier file. FileShare.ReadWrite lets other readers open it
      // while it is written.
      using (FileStream lFileStream = new FileStream(aFile, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
        using (StreamWriter lStreamWriter = new StreamWriter(lFileStream, Encoding.UTF8))
        {
          // Open JSON
          lStreamWriter.Write("{");
          lStreamWriter.Write(GetQuotedText("base_directory_path") + ":" +
                              GetQuotedText(aPath.Replace("\\", "/")) + ",");

          // List of TORNERO files.
          lStreamWriter.Write(GetQuotedText("tornero_files") + ":[");
          // Entries ending in ".tornero" are files; every other entry counts as a Chromeleon
          // directory.
          lStreamWriter.Write(string.Join(",", aProcessedList.Where(x => x.EndsWith(".tornero"))
            .Select(x => GetQuotedText(x.Replace("\\", "/"))).ToList()));
          lStreamWriter.Write("],");

          // List of Chromeleon directories and the deepest common path
          lStreamWriter.Write(GetQuotedText("directories") + ":[");
          List<string> lDirectories = new List<string>();
          foreach (string lDirectory in aProcessedList.Where(x => !x.EndsWith(".tornero")).ToList()) 
          {
            // The common prefix is computed on '\' or '/' segments before they are joined with '/'. With
            // no directories it stays empty and the field is "".
            lCommonDeepestDirectory = GetCommonDeepestDirectory(lCommonDeepestDirectory, lDirectory.Split('\\', '/').ToList(), lIsVirgin);
            lIsVirgin = false;
            lDirectories.Add(lDirectory.Replace("\\", "/"));
          }
          lStreamWriter.Write(string.Join(",", lDirectories.Select(x => GetQuotedText(x)).ToList()));
          lStreamWriter.Write("],");
          lStreamWriter.Write(GetQuotedText("common_deepest_directory") + ":" +
                              GetQuotedText(string.Join("/", lCommonDeepestDirectory)));

          // Close JSON
          lStreamWriter.Write("}");
        }
    }

    // Compute the common path
    private static List<string> GetCommonDeepestDirectory(List<string> aCommon, List<string> aList, bool aIsVirgin)
    {
      // The first directory seeds the common prefix with all its segments. After that the prefix
      // can only shrink.
      if (aIsVirgin)
      {
        return aList;
      }
      
      // Once the prefix is empty it stays empty, so the loop is skipped.
      if (aCommon.Count == 0)
      {
        return aCommon;
      }
      
      List<string> lCommon = new List<string>();
      // E.g. [a,b,c] and [a,b,d] give [a,b]; [a,b] and [x] give [].
      for (int lIndex = 0; lIndex < aCommon.Count && lIndex < aList.Count; lIndex++)
      {
        if (aCommon.ElementAt(lIndex) != aList.ElementAt(lIndex))
        {
          break;
        }
        lCommon.Add(aCommon.ElementAt(lIndex));
      }

      return lCommon;
    }
  }
}
