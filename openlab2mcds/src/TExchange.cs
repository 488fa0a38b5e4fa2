/*
 * Writes a JSON summary of processed paths: the base path, the entries ending in ".tornero", the
 * remaining entries as directories, and the leading path segments shared by all those directories.
 * Backslashes become forward slashes in every written path.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace openlab2mcds {
    internal class TExchange {
        private static string GetQuotedText(string aText) {
            return "\"" + aText + "\"";
        }

        /// <summary>
        /// Writes the JSON summary by hand with no escaping, so quotes in paths would break the
        /// JSON. Entries ending in ".tornero" are files and all others are directories. An empty file
        /// name skips output entirely.
        /// </summary>
        internal static void GenerateExchangeFile(string aFile, string aPath, List<string> aProcessedList) {
            if (string.IsNullOrEmpty(aFile)) return;
            List<string> lCommonDirectory = new();
            // Identify the common deepest directory.
            bool lFirst = true;
            using FileStream fs = new(aFile, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
            using StreamWriter sw = new(fs, Encoding.UTF8);
            sw.Write("{");
            sw.Write(GetQuotedText("base_directory_path") + ":" + GetQuotedText(aPath.Replace("\\", "/")) + ",");
            sw.Write(GetQuotedText("tornero_files") + ":[");
            sw.Write(string.Join(",",
                (from x in aProcessedList where x.EndsWith(".tornero") select GetQuotedText(x.Replace("\\", "/"))).ToList()));
            sw.Write("],");
            sw.Write(GetQuotedText("directories") + ":[");
            List<string> lDirectories = new();
            // Each directory is split on both separators and folded into the running common
            // prefix, with lFirst making the first directory the starting prefix. With no
            // directories the prefix stays empty and an empty string is written.
            foreach (var x in (from x in aProcessedList where !x.EndsWith(".tornero") select x).ToList()) {
                lCommonDirectory = GetCommonDeepestDirectory(lCommonDirectory,
                    x.Split('\\', '/').ToList(), lFirst);
                lFirst = false;
                lDirectories.Add(x.Replace("\\", "/"));
            }
            sw.Write(string.Join(",", (from x in lDirectories select GetQuotedText(x)).ToList()));
            sw.Write("],");
            sw.Write(GetQuotedText("common_deepest_directory") + ":" + GetQuotedText(string.Join("/", lCommonDirectory)));
            sw.Write("}");
        }

        /// <summary>
        /// Returns the segments that aCommon and aList share from the start, stopping at the first
        /// mismatch; for example ["C:","data","a"] and ["C:","data","b"] give ["C:","data"].
        /// </summary>
        private static List<string> GetCommonDeepestDirectory(List<string> aCommon, List<string> aList,
            bool aIsVirgin) {
            // On the first call the whole split path becomes the prefix, since there is nothing
            // yet to compare against.
            if (aIsVirgin) return aList;
            // Once the prefix is empty it stays empty, so later entries cannot restore it.
            if ((aCommon.Count == 0) || (aList.Count == 0)) return aCommon;
            List<string> lResult = new();
            for (int i = 0; (i < System.Math.Min(aCommon.Count, aList.Count)); i++) {
                if (aCommon.ElementAt(i) == aList.ElementAt(i)) {
                    lResult.Add(aCommon.ElementAt(i));
                } else {
                    break;
                }
            }
            return lResult;
        }
    }
}
