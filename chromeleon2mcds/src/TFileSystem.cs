/*
 * Prepares output locations and names. SetupDirectory creates a missing directory and confirms it
 * can be written to by writing and then deleting a probe file. GetValidFilename replaces every
 * character the platform forbids in file names or paths.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace chromeleon2mcds
{
  internal class TFileSystem
  {
    internal static void SetupDirectory(string aPath )
    {
      // Generate the path from scratch
      if (!Directory.Exists(aPath))
      {
        // Any failure in this block, including the not-writable ApplicationException, is rethrown
        // as an IOException whose message names the path. The original exception type is not kept.
        try
        {
          Directory.CreateDirectory(aPath);
          if (!CheckWritable(aPath))
          {
            throw new ApplicationException("Directory '" + aPath + "' is not writable");
          }
        }
        catch (Exception e)
        {
          throw new IOException("Setup of '" + aPath + "' failed: " + e.Message);
        }
      }
      else if (!CheckWritable(aPath))
      {
        throw new ApplicationException("Directory '" + aPath + "' is not writable");
      }
    }

    // Test writing
    private static bool CheckWritable(string aPath)
    {
      // The random name makes a clash with an existing file unlikely.
      string lWritableFile = Path.Combine(aPath, Path.GetRandomFileName());
      try
      {
        using (FileStream lFileStream = new FileStream(lWritableFile, FileMode.Create))
        {
          using (TextWriter lTextWriter = new StreamWriter(lFileStream))
          {
            lTextWriter.WriteLine(".");
          }
        }

        if (File.Exists(lWritableFile))
        {
          File.Delete(lWritableFile);
        }
      }
      catch (Exception e)
      {
        // On failure, the error is logged and any partly written probe file is removed before the
        // method returns false.
        TLogger.Error("Directory '" + aPath + "' is no writable: " + e.Message);
        if (File.Exists(lWritableFile))
        {
          File.Delete(lWritableFile);
        }
        return false;
      }

      return true;
    }
    
    // Return a valid filename

    internal static string GetValidFilename(string aText)
    {
      string lIllegalList = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
      Regex lRegex = new Regex(string.Format("[{0}]", Regex.Escape(lIllegalList)));
      // Each forbidden character becomes '_', so 'a/b' gives 'a_b'.
      return lRegex.Replace(aText, "_");
    }
  }
}
