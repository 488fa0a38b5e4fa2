/*
 * Builds a small JSON database for each test in a fresh temporary folder, and points an
 * environment variable at that database. The database holds services, users, projects, sample sets
 * and injections. Tests then run the program's entry point in this process with the console
 * captured. Batch adds the fixed logon and output options, Files lists what was exported, and
 * Holds searches exported bytes for an expected sequence of values. The constructor writes the
 * database and resets the static overwrite flag, and Dispose removes the environment variable and
 * the whole folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace empower2mcds.Tests
{
    /// <summary>
    /// A small Empower database written for each test, an output folder, and the program's own entry point.
    /// </summary>
    public class TestData : IDisposable
    {
        /// <summary>
        /// A new GUID in "N" form for each instance gives every test its own folder, so Dispose can
        /// delete it without touching another test's files.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "empower2mcds-tests-" + Guid.NewGuid().ToString("N"));
        public string Out => Path.Combine(Root, "out");

        /// <summary>
        /// Null entries are dropped, so a one-dimensional channel is serialized with no X key at
        /// all. For example, Uv gives Channel, ChannelType, ChannelId, Time and Y only.
        /// </summary>
        static object Channel(int aId, string aName, int aType, float[] aTime, object aY, object aX = null) =>
            new Dictionary<string, object> { { "Channel", aName }, { "ChannelType", aType }, { "ChannelId", aId }, { "Time", aTime }, { "Y", aY }, { "X", aX } }
                .Where(p => p.Value != null).ToDictionary(p => p.Key, p => p.Value);

        static object Injection(int aId, int aInjection, string aVial, string aSample, params object[] aChannels) =>
            new { InjectionId = aId, Injection = aInjection, Vial = aVial, SampleName = aSample, Channels = aChannels };

        static object Uv(int aId) => Channel(aId, "UV 254", 2, new float[] { 0, 1, 2 }, new float[] { 1, 5, 2 });

        public TestData()
        {
            Directory.CreateDirectory(Out);
            // There are two project paths, and the second is written with a backslash under the
            // first. Injection 11 mixes one-dimensional channels with PDA and MS channels whose Y
            // and X hold one row per time point, and SetB holds a channel of type 1.
            var db = new
            {
                Services = new[] { "SVC" },
                Users = new Dictionary<string, string> { { "u", "pw" } },
                Projects = new object[]
                {
                    new { Path = "P", SampleSets = new object[]
                    {
                        new { SampleSetName = "SetA", Injections = new[]
                        {
                            Injection(11, 1, "1:A,1", "Alpha", Uv(101),
                                Channel(102, "PDA", 3, new float[] { 0, 1 }, new[] { new float[] { 1, 2 }, new float[] { 3, 4 } }, new[] { new float[] { 200, 300 }, new float[] { 200, 300 } }),
                                Channel(103, "MS", 4, new float[] { 0, 1 }, new[] { new float[] { 5, 7 }, new float[] { 6, 8 } }, new[] { new float[] { 100, 200 }, new float[] { 100, 300 } }),
                                Channel(104, "TMD Flow", 2, new float[] { 0, 1 }, new float[] { 1, 1 })),
                            Injection(12, 2, "1:A,2", "Beta", Uv(105))
                        } },
                        new { SampleSetName = "SetB", Injections = new[] { Injection(13, 1, "2:B,1", "Gamma", Uv(106), Channel(107, "Odd", 1, new float[] { 0 }, new float[] { 1 })) } }
                    } },
                    new { Path = @"P\Sub", SampleSets = new object[]
                    {
                        new { SampleSetName = "SetC", Injections = new[] { Injection(21, 1, "3:C,1", "Delta", Uv(108)) } }
                    } }
                }
            };
            File.WriteAllText(Path.Combine(Root, "db.json"), JsonConvert.SerializeObject(db));
            Environment.SetEnvironmentVariable("EMPOWER_DATABASE", Path.Combine(Root, "db.json"));
            // TOptions.Overwrite is static and outlives a test in the same process, so each test
            // starts from false.
            TOptions.Overwrite = false;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("EMPOWER_DATABASE", null);
            Directory.Delete(Root, true);
        }

        /// <summary>
        /// Program.Main with the given arguments; returns the exit code and what was written to the console.
        /// </summary>
        public static (int, string) Run(params string[] aArgs)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // Environment.ExitCode is process-wide, so a value left by an earlier run is
                // cleared before Main runs.
                Environment.ExitCode = 0;
                // Main is called through reflection with the arguments as its single string array,
                // and the cast assumes it returns an int.
                int code = (int)typeof(TOptions).Assembly.EntryPoint.Invoke(null, new object[] { aArgs });
                return (code, output.ToString());
            }
            finally
            {
                // The console is restored in finally, so a Main that throws does not leave later
                // tests writing into this StringWriter; Console.Error is not captured here.
                Console.SetOut(console);
            }
        }

        /// <summary>
        /// The logon values match the user "u" with password "pw" and the service "SVC" written by
        /// the constructor, and the test's own arguments come after them.
        /// </summary>
        public (int, string) Batch(params string[] aArgs) =>
            Run(new[] { "-b", "-o", Out, "-u", "u", "-k", "pw", "-d", "SVC" }.Concat(aArgs).ToArray());

        /// <summary>
        /// Exported .tornero files, relative to the output folder, with '/' separators, sorted.
        /// </summary>
        public string[] Files() =>
            Directory.GetFiles(Out, "*.tornero", SearchOption.AllDirectories).Select(f => f.Substring(Out.Length + 1).Replace('\\', '/')).OrderBy(f => f).ToArray();

        /// <summary>
        /// True when the bytes hold the sequence, as BinaryWriter writes it, of the given ints, floats and strings.
        /// </summary>
        public static bool Holds(byte[] aBytes, params object[] aValues)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            foreach (object value in aValues)
            {
                // Strings are written as a 4-byte int length followed by the UTF-8 bytes, not with
                // BinaryWriter's own string prefix. For "UV 254" that is 06 00 00 00 followed by
                // six bytes.
                if (value is string text)
                {
                    writer.Write(Encoding.UTF8.GetByteCount(text));
                    writer.Write(Encoding.UTF8.GetBytes(text));
                }
                else if (value is float number)
                    writer.Write(number);
                else if (value is byte b)
                    writer.Write(b);
                else
                    writer.Write((int)value);
            }
            byte[] needle = stream.ToArray();
            // This is a plain search at every start offset; an empty value list gives an empty
            // needle, which returns true.
            for (int i = 0; i + needle.Length <= aBytes.Length; i++)
            {
                int j = 0;
                while (j < needle.Length && aBytes[i + j] == needle[j])
                    j++;
                if (j == needle.Length)
                    return true;
            }
            return false;
        }
    }
}
