// Stand-in for the Agilent OpenLab SDK (not the vendor's code): the project data folder that every stand-in type reads.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Agilent.OpenLab
{
    /// <summary>
    /// The OpenLab data folder: the OPENLAB_DATA environment variable, else the sample data
    /// stubs/openlab/data found above this assembly. It holds users.json, projects.json and one
    /// folder per project with its Results tree.
    /// </summary>
    internal static class DataFolder
    {
        internal static string Root
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("OPENLAB_DATA");
                if (!string.IsNullOrEmpty(root))
                    return root;
                for (var dir = new DirectoryInfo(Path.GetDirectoryName(new Uri(typeof(DataFolder).Assembly.CodeBase).LocalPath)); dir != null; dir = dir.Parent)
                {
                    string candidate = Path.Combine(dir.FullName, "stubs", "openlab", "data");
                    if (Directory.Exists(candidate))
                        return candidate;
                }
                throw new DirectoryNotFoundException("OpenLab data folder not found: set OPENLAB_DATA");
            }
        }

        internal static JToken Read(string aPath)
        {
            using (var reader = new JsonTextReader(File.OpenText(aPath)) { DateParseHandling = DateParseHandling.None })
                return JToken.ReadFrom(reader);
        }

        internal static JArray Projects => (JArray)Read(Path.Combine(Root, "projects.json"));

        internal static JToken Project(int aId)
        {
            return Projects.FirstOrDefault(p => (int)p["Id"] == aId) ?? throw new ArgumentException($"Project {aId} not found");
        }

        internal static bool IsUser(string aUser, string aPassword)
        {
            return Read(Path.Combine(Root, "users.json")).Any(u => (string)u["UserName"] == aUser && (string)u["Password"] == aPassword);
        }

        /// <summary>
        /// A ticket is needed for every call after logon; the stand-in cannot see whom another
        /// service gave it to, so any non-empty ticket is taken.
        /// </summary>
        internal static void CheckTicket(string aTicket)
        {
            if (string.IsNullOrEmpty(aTicket))
                throw new UnauthorizedAccessException("No ticket: log on first");
        }
    }
}
