/*
 * Prepares the output folder and cleans text for use as a file name. SetupDirectory only acts on a
 * missing folder: it creates it and checks that it can be written by writing and deleting a random
 * file. An existing folder is not checked. Any failure, including a folder that can't be written,
 * is raised as an IOException.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace empower2mcds
{
    class TFileSystem
    {
        internal static void SetupDirectory(string aPath)
        {
            if (!Directory.Exists(aPath))
            {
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
        }

        /// <summary>
        /// Logs and returns false instead of throwing, and deletes the probe file on both paths, so
        /// no stray file is left when the check succeeds.
        /// </summary>
        private static bool CheckWritable(string aPath)
        {
            var filePath = Path.Combine(aPath, Path.GetRandomFileName());
            try
            {
                using (var stream = new FileStream(filePath, FileMode.Create))
                using (TextWriter writer = new StreamWriter(stream))
                {
                    writer.WriteLine(".");
                }

                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (Exception e)
            {
                TLogger.Error("Directory '" + aPath + "' is no writable: " + e.Message);
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Replaces each character that is not valid in a file name or a path with "_"; on Windows,
        /// "a/b:c" becomes "a_b_c".
        /// </summary>
        internal static string GetValidFilename(string aText)
        {
            string invalid = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
            Regex r = new Regex(string.Format("[{0}]", Regex.Escape(invalid)));

            return r.Replace(aText, "_");
        }

    }
}
