/*
 * Prepares output directories and cleans file names. SetupDirectory creates a missing directory
 * and checks it with CheckWritable, reporting any failure as a single IOException.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace openlab2mcds {

    internal class TFileSystem {
        internal static void SetupDirectory(string aPath) {
            // An existing directory is left as it is and is not tested for writability.
            if (!Directory.Exists(aPath)) {
                try {
                    Directory.CreateDirectory(aPath);
                    if (!CheckWritable(aPath))
                        throw new ApplicationException("Directory '" + aPath + "' is not writable");
                } catch (Exception lException) {
                    throw new IOException("Setup of '" + aPath + "' failed: " + lException.Message);
                }
            }
        }

        /// <summary>
        /// Writes and deletes a randomly named probe file. Any exception is logged and reported as
        /// false, and the probe is removed if it was created.
        /// </summary>
        private static bool CheckWritable(string aPath) {
            string lFilename = Path.Combine(aPath, Path.GetRandomFileName());
            try {
                using (FileStream fs = new(lFilename, FileMode.Create)) {
                    using (TextWriter tw = new StreamWriter(fs)) {
                        tw.WriteLine(".");
                    }
                }
                if (File.Exists(lFilename)) File.Delete(lFilename);
            } catch (Exception lException) {
                TLogger.Error("Directory '" + aPath + "' is no writable: " + lException.Message);
                if (File.Exists(lFilename)) File.Delete(lFilename);
                return false;
            }
            return true;
        }

        internal static string GetValidFilename(string aText) {
            // Each character that is invalid in file names or paths is replaced with an
            // underscore, so "a/b" becomes "a_b".
            string lInvalidChars = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
            Regex lRegex = new Regex($"[{Regex.Escape(lInvalidChars)}]");
            return lRegex.Replace(aText, "_");
        }
    }
}
