// Stand-in for the MillenniumToolkit (Empower toolkit) library: a small .NET replacement, written from the calls
// empower2mcds makes, with only those types and members. It works on a JSON database file, named by the
// environment variable EMPOWER_DATABASE (default: empower.json beside this assembly, copied from stubs/empower/):
// { "Services": [...], "Users": { name: password }, "Projects": [ { "Path": "A\\B", "SampleSets": [ { fields...,
// "Injections": [ { fields..., "Channels": [ { fields..., "Time": [...], "Y": [...] or [[...]], "X": [[...]] } ] } ] } ] } ] }
// A field is any property that is not an array; a row also answers the fields of the rows above it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace MillenniumToolkit
{
    public enum mtkCriteria { mtkSearch }

    public enum mtkOperator { mtkEQ, mtkGT, mtkGTE }

    public enum mtkFieldType { mtkSampleSet, mtkInjection, mtkChannel }

    /// <summary>
    /// The database file and the state of the logon (one per process, as the viewers find it without a handle).
    /// </summary>
    internal static class Database
    {
        internal static readonly string[] Levels = { "SampleSets", "Injections", "Channels" };
        internal static JObject Logged;
        internal static JObject OpenProject;

        internal static JObject Load()
        {
            string path = Environment.GetEnvironmentVariable("EMPOWER_DATABASE");
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(Path.GetDirectoryName(typeof(Database).Assembly.Location), "empower.json");
            }
            return JObject.Parse(File.ReadAllText(path));
        }

        internal static JObject Project()
        {
            return OpenProject ?? throw new InvalidOperationException("No project is open");
        }

        /// <summary>
        /// Rows of the open project at aTarget level (0 sample sets, 1 injections, 2 channels), each with its parents.
        /// </summary>
        internal static List<Record> Rows(int aTarget, Func<Record> aNew)
        {
            List<Record> rows = new List<Record>();
            Collect(Project(), null, 0, aTarget, aNew, rows);
            return rows;
        }

        private static void Collect(JObject aData, Record aParent, int aLevel, int aTarget, Func<Record> aNew, List<Record> aRows)
        {
            foreach (JObject data in (aData[Levels[aLevel]] as JArray) ?? new JArray())
            {
                Record row = aLevel == aTarget ? aNew() : new Record();
                row.Data = data;
                row.Parent = aParent;
                row.Level = aLevel;
                if (aLevel == aTarget)
                {
                    aRows.Add(row);
                }
                else
                {
                    Collect(data, row, aLevel + 1, aTarget, aNew, aRows);
                }
            }
        }

        /// <summary>
        /// Field names of a level: those of the levels above it, then its own, as the open project's rows hold them.
        /// </summary>
        internal static List<string> Fields(int aLevel)
        {
            List<string> fields = new List<string>();
            for (int level = 0; level <= aLevel; level++)
            {
                foreach (Record row in Rows(level, () => new Record()))
                {
                    fields.AddRange(row.Data.Properties().Where(p => !(p.Value is JArray)).Select(p => p.Name).Except(fields).ToList());
                }
            }
            return fields;
        }

        internal static object Value(JToken aToken)
        {
            switch (aToken.Type)
            {
                case JTokenType.Integer:
                    long value = (long)aToken;
                    return value >= int.MinValue && value <= int.MaxValue ? (object)(int)value : value;
                case JTokenType.Float:
                    return (double)aToken;
                case JTokenType.Null:
                    return null;
                default:
                    return ((JValue)aToken).Value;
            }
        }
    }

    /// <summary>
    /// Logon to a database service, with or without a project, and the lists that need no project.
    /// </summary>
    public class Project
    {
        public object[] Services
        {
            get { return Database.Load()["Services"].Select(s => (object)(string)s).ToArray(); }
        }

        /// <summary>
        /// Paths of the projects of the service, or DBNull when there is none.
        /// </summary>
        public object Names
        {
            get
            {
                JObject db = Database.Logged ?? throw new InvalidOperationException("Not logged on");
                string[] names = db["Projects"].Select(p => (string)p["Path"]).ToArray();
                return names.Length == 0 ? (object)DBNull.Value : names;
            }
        }

        /// <summary>
        /// Throws when the service, the user or the password is wrong, or the project (if given) is not found.
        /// </summary>
        public void Logon(string aService, string aProject, string aUser, string aPassword)
        {
            JObject db = Database.Load();
            if (!db["Services"].Any(s => (string)s == aService))
            {
                throw new ArgumentException("Unknown database service '" + aService + "'");
            }
            JToken password = db["Users"]?[aUser ?? ""];
            if (password == null || (string)password != aPassword)
            {
                throw new UnauthorizedAccessException("Invalid user name or password");
            }
            JObject project = null;
            if (!string.IsNullOrEmpty(aProject))
            {
                project = (JObject)db["Projects"].FirstOrDefault(p => (string)p["Path"] == aProject)
                    ?? throw new ArgumentException("Project '" + aProject + "' not found");
            }
            Database.Logged = db;
            Database.OpenProject = project;
        }

        public void Logoff()
        {
            Database.Logged = null;
            Database.OpenProject = null;
        }
    }

    /// <summary>
    /// A row (sample set, injection or channel) of the open project.
    /// </summary>
    public class Record
    {
        internal JObject Data;
        internal Record Parent;
        internal int Level;

        /// <summary>
        /// The value of a field of this row or of a row above it; null for a known field the row does not hold.
        /// </summary>
        public dynamic Get(string aName)
        {
            for (Record row = this; row != null; row = row.Parent)
            {
                JToken token = row.Data[aName];
                if (token != null && !(token is JArray))
                {
                    return Database.Value(token);
                }
            }
            if (Database.Fields(Level).Contains(aName))
            {
                return null;
            }
            throw new ArgumentException("Unknown field '" + aName + "'");
        }
    }

    public class SampleSet : Record { }

    public class Injection : Record { }

    public class Channel : Record { }

    /// <summary>
    /// The rows a viewer fetched.
    /// </summary>
    public class Records<T> : IEnumerable where T : Record
    {
        internal List<T> Rows = new List<T>();

        public int Count
        {
            get { return Rows.Count; }
        }

        public T Item(int aIndex)
        {
            return Rows[aIndex];
        }

        public IEnumerator GetEnumerator()
        {
            return Rows.GetEnumerator();
        }
    }

    public class SampleSets : Records<SampleSet> { }

    public class Injections : Records<Injection> { }

    public class Channels : Records<Channel> { }

    /// <summary>
    /// One condition of a search: the named field compared with Condition (as numbers when both are numbers).
    /// </summary>
    public class SearchField
    {
        public mtkOperator Operator { get; set; }
        public string Condition { get; set; }
        public string Name { get; set; }
        public mtkFieldType Type { get; set; }

        internal bool Matches(Record aRow)
        {
            object value = aRow.Get(Name);
            if (value == null)
            {
                return false;
            }
            int compare = !(value is string) && double.TryParse(Condition, NumberStyles.Float, CultureInfo.InvariantCulture, out double number)
                ? Convert.ToDouble(value).CompareTo(number)
                : string.CompareOrdinal(Convert.ToString(value, CultureInfo.InvariantCulture), Condition);
            return Operator == mtkOperator.mtkEQ ? compare == 0 : Operator == mtkOperator.mtkGT ? compare > 0 : compare >= 0;
        }
    }

    public class SearchFields : List<SearchField> { }

    /// <summary>
    /// Fetches the rows of one level of the open project that meet every search field.
    /// </summary>
    public class Viewer<TList, TRow> where TList : Records<TRow>, new() where TRow : Record, new()
    {
        private readonly int Level;

        public mtkCriteria Criteria { get; set; }
        public SearchFields SearchFields { get; } = new SearchFields();

        internal Viewer(int aLevel)
        {
            Level = aLevel;
        }

        public string[] Fields
        {
            get { return Database.Fields(Level).ToArray(); }
        }

        public TList Fetch()
        {
            TList list = new TList();
            list.Rows = Database.Rows(Level, () => new TRow()).Where(r => SearchFields.All(f => f.Matches(r))).Cast<TRow>().ToList();
            return list;
        }
    }

    public class SampleSetViewer : Viewer<SampleSets, SampleSet>
    {
        public SampleSetViewer() : base(0) { }
    }

    public class InjectionViewer : Viewer<Injections, Injection>
    {
        public InjectionViewer() : base(1) { }
    }

    public class ChannelViewer : Viewer<Channels, Channel>
    {
        public ChannelViewer() : base(2) { }
    }

    /// <summary>
    /// Reads the data of the channels added to Ids: scans of (time, x values, y values). A chromatogram (type 2)
    /// has one y value and no x value a scan; PDA and MS scans have wavelengths or m/z as x.
    /// </summary>
    public class Chrom
    {
        public List<int> Ids { get; } = new List<int>();

        /// <summary>
        /// Get2DRepresentation returns its times only when set.
        /// </summary>
        public bool OutputTimeData { get; set; }

        private List<Tuple<float, float[], float[]>> Scans(float aStart, float aEnd)
        {
            List<Tuple<float, float[], float[]>> scans = new List<Tuple<float, float[], float[]>>();
            foreach (Record channel in Database.Rows(2, () => new Record()).Where(c => Ids.Contains((int)c.Get("ChannelId"))))
            {
                JArray times = (JArray)channel.Data["Time"];
                JArray ys = (JArray)channel.Data["Y"];
                for (int i = 0; i < times.Count; i++)
                {
                    float time = (float)times[i];
                    if (time >= aStart && time <= aEnd)
                    {
                        scans.Add(Tuple.Create(time,
                            ys[i] is JArray ? channel.Data["X"][i].Select(x => (float)x).ToArray() : new float[0],
                            ys[i] is JArray y ? y.Select(v => (float)v).ToArray() : new[] { (float)ys[i] }));
                    }
                }
            }
            return scans.OrderBy(s => s.Item1).ToList();
        }

        /// <summary>
        /// Start and end time, lowest and highest x, lowest and highest y.
        /// </summary>
        public object Ranges
        {
            get
            {
                var scans = Scans(float.MinValue, float.MaxValue);
                float[] xs = scans.SelectMany(s => s.Item2).DefaultIfEmpty(0).ToArray();
                float[] ys = scans.SelectMany(s => s.Item3).DefaultIfEmpty(0).ToArray();
                return new float[] { scans.Count > 0 ? scans.First().Item1 : 0, scans.Count > 0 ? scans.Last().Item1 : 0,
                    xs.Min(), xs.Max(), ys.Min(), ys.Max() };
            }
        }

        /// <summary>
        /// Times and the summed y of each scan between the two times.
        /// </summary>
        public object GetChrom(float aStart, float aEnd)
        {
            var scans = Scans(aStart, aEnd);
            return new object[] { scans.Select(s => s.Item1).ToArray(), scans.Select(s => s.Item3.Sum()).ToArray() };
        }

        public object Get2DRepresentation(float aStart, float aEnd)
        {
            object[] chrom = (object[])GetChrom(aStart, aEnd);
            return new object[] { OutputTimeData ? chrom[0] : null, chrom[1] };
        }

        /// <summary>
        /// Times, intensities [time, x] and the x values (every x of the scans between the given bounds); an x that a
        /// scan lacks has intensity 0.
        /// </summary>
        public object Get3D(float aStart, float aEnd, float aLow, float aHigh)
        {
            var scans = Scans(aStart, aEnd);
            float[] xs = scans.SelectMany(s => s.Item2).Where(x => x >= aLow && x <= aHigh).Distinct().OrderBy(x => x).ToArray();
            float[,] intensities = new float[scans.Count, xs.Length];
            for (int i = 0; i < scans.Count; i++)
            {
                for (int j = 0; j < scans[i].Item2.Length; j++)
                {
                    int k = Array.IndexOf(xs, scans[i].Item2[j]);
                    if (k >= 0)
                    {
                        intensities[i, k] = scans[i].Item3[j];
                    }
                }
            }
            return new object[] { scans.Select(s => s.Item1).ToArray(), intensities, xs };
        }

        /// <summary>
        /// The scan nearest to aTime: its time, its x values between the bounds and their intensities.
        /// </summary>
        public object GetSpectra(float aLow, float aHigh, float aTime)
        {
            var scan = Scans(float.MinValue, float.MaxValue).OrderBy(s => Math.Abs(s.Item1 - aTime)).First();
            int[] kept = Enumerable.Range(0, scan.Item2.Length).Where(j => scan.Item2[j] >= aLow && scan.Item2[j] <= aHigh).ToArray();
            return new object[] { scan.Item1, kept.Select(j => scan.Item2[j]).ToArray(), kept.Select(j => scan.Item3[j]).ToArray() };
        }
    }
}
