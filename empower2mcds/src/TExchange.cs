/*
 * Writes the exchange JSON that lists what an export run produced. GenerateExchangeFile splits the
 * processed paths into .tornero files and directories, and folds the directories one at a time
 * through GetCommonDeepestDirectory, the first one seeding the common prefix. The output is one
 * line with no whitespace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace empower2mcds
{
    class TExchange
    {
        private static string GetQuotedText(string aText)
        {
            return "\"" + aText + "\"";
        }

        /// <summary>
        /// Writes the JSON by hand: the base path, the .tornero files, all other entries as
        /// directories, and their deepest common folder. Backslashes become slashes; other text is
        /// quoted without escaping. With no file name nothing is written.
        /// </summary>
        internal static void GenerateExchangeFile(string aFile, string aPath, List<string> aProcessedList)
        {
            if (String.IsNullOrEmpty(aFile))
            {
                return;
            }

            List<string> deepestList = new List<string>();
            bool isFirst = true;

            // FileMode.Create replaces an existing file, and FileShare.ReadWrite lets other
            // processes open it while it is being written.
            using (System.IO.FileStream fs = new System.IO.FileStream(aFile, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite))
            using (System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(fs, Encoding.UTF8))
            {
                streamWriter.Write("{");

                {
                    streamWriter.Write(GetQuotedText("base_directory_path") + ":" + GetQuotedText(aPath.Replace("\\", "/")) + ",");
                    streamWriter.Write(GetQuotedText("tornero_files") + ":[");
                    streamWriter.Write(string.Join(",", aProcessedList.Where(x => x.EndsWith(".tornero")).ToList().Select(x => {
                        return GetQuotedText(x.Replace("\\", "/"));
                        }).ToList()));
                    streamWriter.Write("],");

                    streamWriter.Write(GetQuotedText("directories") + ":[");

                    List<string> directories = new List<string>();
                    List<string> dirList = aProcessedList.Where(x => !x.EndsWith(".tornero")).ToList();

                    foreach (string dir in dirList)
                    {
                        // Splits on backslashes or slashes before they are replaced, so a\b\c and
                        // a/b/d give a common folder of a/b.
                        deepestList = GetCommonDeepestDirectory(deepestList, dir.Split('\\', '/').ToList(), isFirst);
                        isFirst = false;
                        directories.Add(dir.Replace("\\", "/"));
                    }

                    streamWriter.Write(string.Join(",", directories.Select(x => {
                        return GetQuotedText(x);
                        }).ToList()));
                    streamWriter.Write("],");

                    // With no directories the list stays empty and the value is "". Entries such
                    // as C:\out\a and C:\out\b give C:/out.
                    streamWriter.Write(GetQuotedText("common_deepest_directory") + ":" + GetQuotedText(String.Join("/", deepestList)));
                }

                streamWriter.Write("}");
            }
        }

        /// <summary>
        /// The first call returns the split path as the prefix. After that, the result is the
        /// leading run of segments that match exactly and case-sensitively. For example, [C:, out,
        /// a] with [C:, out, b, c] gives [C:, out].
        /// </summary>
        private static List<string> GetCommonDeepestDirectory(List<string> aCommon, List<string> aList, bool aIsVirgin)
        {
            if (aIsVirgin)
            {
                return aList;
            }

            // An empty prefix can never grow again, so later directories are not compared.
            if (aCommon.Count == 0)
            {
                return aCommon;
            }

            List<string> result = new List<string>();

            for (int i=0; i<aCommon.Count && i<aList.Count; i++)
            {
                if (!aCommon.ElementAt(i).Equals(aList.ElementAt(i)))
                {
                    break;
                }
                result.Add(aCommon.ElementAt(i));
            }

            return result;
        }
    }
}
