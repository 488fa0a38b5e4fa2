/*
 * Writes a throwaway data vault as JSON files under a unique temp folder and points
 * CHROMELEON_SDK_DATA at it. Run then calls the program's entry point by reflection with the
 * console captured. TorneroReader walks a written file in order: it keeps the names, metadata and
 * point counts the tests compare and skips other sections by their length prefixes. The
 * environment variable and the console are shared by the whole process, so only one vault can be
 * in use at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace chromeleon2mcds.Tests
{
    /// <summary>
    /// Writes a small data vault for the SDK stand-in and runs the program's own entry point on it.
    /// TestVault: Projects/{SeqA: Std_1 (signal, UV spectra, MS), QC_Std_2 (signal), Blank (no channels);
    /// SeqB: Sample_1 (signal); Sub/SeqC: C1 (signal)}, Other/EmptySeq: Blank.
    /// </summary>
    internal class TestVault : IDisposable
    {
        internal const string Url = "chrom://localhost/TestVault";
        /// <summary>
        /// A new GUID per instance keeps each test's vault and output apart.
        /// </summary>
        internal readonly string Root = Path.Combine(Path.GetTempPath(), "c2m-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Output lies under Root, so Dispose removes it as well.
        /// </summary>
        internal string Output => Path.Combine(Root, "out");

        internal TestVault()
        {
            var wVault = Path.Combine(Root, "data", "TestVault");
            Directory.CreateDirectory(wVault);
            Directory.CreateDirectory(Output);
            // vault.json holds a single user with full access, whose name and key match the ones
            // the tests pass.
            File.WriteAllText(Path.Combine(wVault, "vault.json"),
                new JObject {["users"] = new JArray(new JObject {["name"] = "tester", ["password"] = "secret", ["roles"] = new JArray("Full Access")})}.ToString());
            Sequence(wVault, "Projects/SeqA", Injection("Std_1", true, true, true), Injection("QC_Std_2", true), Injection("Blank"));
            Sequence(wVault, "Projects/SeqB", Injection("Sample_1", true));
            Sequence(wVault, "Projects/Sub/SeqC", Injection("C1", true));
            Sequence(wVault, "Other/EmptySeq", Injection("Blank"));
            // The variable is set only after every file exists. It names the folder that holds
            // TestVault, the vault that Url points to.
            Environment.SetEnvironmentVariable("CHROMELEON_SDK_DATA", Path.Combine(Root, "data"));
        }

        private static void Sequence(string aVault, string aPath, params JObject[] aInjections)
        {
            // aPath uses '/', which Path.Combine keeps and Windows accepts as a separator.
            var wPath = Path.Combine(aVault, aPath);
            Directory.CreateDirectory(wPath);
            File.WriteAllText(Path.Combine(wPath, "sequence.json"), new JObject
            {
                ["description"] = "Test " + aPath, ["instrument"] = "LC-7", ["created"] = "2024-01-02T08:00:00",
                ["injections"] = new JArray(aInjections)
            }.ToString());
        }

        /// <summary>
        /// Builds [x, y] pairs for i from 0 to aCount-1.
        /// </summary>
        private static JArray Points(int aCount, Func<int, double> aX, Func<int, double> aY) =>
            new JArray(Enumerable.Range(0, aCount).Select(i => new JArray(aX(i), aY(i))));

        private static JObject Injection(string aName, bool aSignal = false, bool aSpectra = false, bool aMs = false)
        {
            // Every injection has the same type, status, volume 5.0 and position; only the flags
            // decide which channels it gets.
            var wInjection = new JObject {["name"] = aName, ["type"] = "Standard", ["status"] = "Finished", ["volume"] = 5.0, ["position"] = "A1"};
            if (aSignal)
                wInjection["signals"] = new JArray(new JObject {["name"] = "UV_VIS_1", ["points"] = Points(10, i => i * 0.1, i => i * i)});
            if (aSpectra)
                wInjection["spectralFields"] = new JArray(new JObject {["name"] = "3DFIELD", ["spectra"] = new JArray(
                    Enumerable.Range(0, 3).Select(k => new JObject {["time"] = 1.0 + k, ["integrationTime"] = 0.25, ["points"] = Points(5, i => 200 + 10 * i, i => k + i)}))});
            if (aMs)
                wInjection["msRawItems"] = new JArray(new JObject {["name"] = "MS_1", ["scans"] = new JArray(
                    Enumerable.Range(0, 2).Select(k => new JObject {["time"] = 1.5 + k, ["points"] = Points(3, i => 100 + i, i => i == 1 ? 900 + k : 10)}))});
            return wInjection;
        }

        /// <summary>Runs Program.Main with the arguments; returns the exit code and what went to the console.</summary>
        internal static (int Code, string Out) Run(params string[] aArgs)
        {
            var wOut = new StringWriter();
            // The old writers are saved so the finally block can restore them even when Main
            // throws. Out and Error go into one StringWriter, so error messages appear in the same
            // text.
            var (wStdOut, wStdErr) = (Console.Out, Console.Error);
            Console.SetOut(wOut);
            Console.SetError(wOut);
            try
            {
                // The entry point of the assembly holding TOptions is called with the argument
                // array as its single parameter, and its int result is the exit code. An exception
                // thrown inside it arrives wrapped in a TargetInvocationException.
                var wCode = (int) typeof(TOptions).Assembly.EntryPoint.Invoke(null, new object[] {aArgs});
                return (wCode, wOut.ToString());
            }
            finally
            {
                Console.SetOut(wStdOut);
                Console.SetError(wStdErr);
            }
        }

        /// <summary>The .tornero files under the output folder, relative to it, with '/'.</summary>
        internal List<string> Files() => Directory.GetFiles(Output, "*.tornero", SearchOption.AllDirectories)
            .Select(f => f.Substring(Output.Length + 1).Replace('\\', '/')).OrderBy(f => f).ToList();

        public void Dispose()
        {
            // An IOException, for example from a file that is still open, leaves the temp folder
            // in place instead of failing the test.
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }

    /// <summary>Reads back a .tornero file as the writer lays it out.</summary>
    internal class TorneroReader
    {
        /// <summary>
        /// Used only while the constructor runs; the using block disposes it.
        /// </summary>
        private readonly BinaryReader Reader;
        internal byte[] Header;
        internal string Parent, Injection;
        internal Dictionary<string, object> Tornero, Sequence, InjectionMetadata;
        internal List<(string Name, byte Tag, Dictionary<string, object> Metadata, List<Dictionary<string, object>> Spectra, int Points)> Channels =
            new List<(string, byte, Dictionary<string, object>, List<Dictionary<string, object>>, int)>();

        internal TorneroReader(string aFile)
        {
            // The file is read in order: the header, then three name-and-metadata sections, then
            // the channels, then three trailing blocks. Each metadata set follows a
            // length-prefixed block that is skipped. The 8 bytes before Parent and before
            // Injection are skipped without reading them.
            using (Reader = new BinaryReader(File.OpenRead(aFile)))
            {
                Header = Reader.ReadBytes(16);
                Block();
                Tornero = Metadata();
                Reader.ReadBytes(8);
                Parent = Text();
                Block();
                Sequence = Metadata();
                Reader.ReadBytes(8);
                Injection = Text();
                Block();
                InjectionMetadata = Metadata();
                // Channel ids must run 1, 2, 3 and so on in order; any other id throws.
                var wCount = Reader.ReadInt32();
                for (var c = 1; c <= wCount; c++)
                {
                    if (Reader.ReadInt32() != c) throw new InvalidDataException("channel id");
                    var wName = Text();
                    Block();
                    var wTag = Reader.ReadByte();
                    var wMetadata = Metadata();
                    var wSpectra = new List<Dictionary<string, object>>();
                    var wPoints = 0;
                    // A tag 2 channel has a second metadata set, which is skipped, and one point
                    // list. Other channels have a spectrum count, then per spectrum an int, its
                    // metadata, a double and a point list.
                    if (wTag == 2)
                    {
                        Metadata();
                        wPoints = Points();
                    }
                    else
                    {
                        for (var s = Reader.ReadInt32(); s > 0; s--)
                        {
                            Reader.ReadInt32();
                            wSpectra.Add(Metadata());
                            Reader.ReadDouble();
                            wPoints += Points();
                        }
                    }
                    // Every channel ends with one more block, which is skipped.
                    Block();
                    Channels.Add((wName, wTag, wMetadata, wSpectra, wPoints));
                }
                Block(); Block(); Block();
                // Any bytes left after the three trailing blocks mean the layout was read wrongly.
                if (Reader.BaseStream.Position != Reader.BaseStream.Length) throw new InvalidDataException("trailing bytes");
            }
        }

        /// <summary>
        /// An int32 length followed by that many bytes, all skipped.
        /// </summary>
        private void Block() => Reader.ReadBytes(Reader.ReadInt32());

        /// <summary>
        /// A string is an int32 byte length followed by that many UTF-8 bytes.
        /// </summary>
        private string Text() => Encoding.UTF8.GetString(Reader.ReadBytes(Reader.ReadInt32()));

        private int Points()
        {
            var wCount = Reader.ReadInt32();
            // Each point takes 16 bytes, two doubles; only the count is kept.
            Reader.ReadBytes(wCount * 16);
            return wCount;
        }

        private Dictionary<string, object> Metadata()
        {
            var wResult = new Dictionary<string, object>();
            // A count, then per entry a key, a tag byte and a value: tag 0 is a string, 1 a byte,
            // 4 an int32 and 8 a double. Any other tag throws.
            for (var n = Reader.ReadInt32(); n > 0; n--)
            {
                var wKey = Text();
                var wTag = Reader.ReadByte();
                wResult[wKey] = wTag == 0 ? Text() : wTag == 1 ? Reader.ReadByte() : wTag == 4 ? Reader.ReadInt32() : wTag == 8 ? (object) Reader.ReadDouble()
                    : throw new InvalidDataException("tag " + wTag);
            }
            return wResult;
        }
    }
}
