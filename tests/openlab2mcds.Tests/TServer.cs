/*
 * Starts the HTTP server program once for the shared test collection and waits until its output
 * reports that it has started. It runs the newest built dll with dotnet on the sample data. All
 * tests in the collection reuse this server, and it is killed at the end. Run and RunMain call the
 * program's entry point in this process with console output captured, and Run first registers the
 * install folder. TTorneroFile reads an exported file block by block, asserts the fixed zero
 * blocks and running counters, and finally checks that every byte was read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace openlab2mcds.Tests
{
    /// <summary>
    /// Starts the OpenLab REST services stand-in (its built dll) on the sample data, waits until it
    /// listens, and stops it at the end. Ports busy with another server are waited for.
    /// </summary>
    public class TServer : IDisposable
    {
        /// <summary>
        /// Walks up from the test binaries' folder to the first folder that holds mcds.sln.
        /// </summary>
        internal static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
        /// <summary>
        /// The path ends with a separator, so it matches the value the interactive test finds saved
        /// in the registry.
        /// </summary>
        internal static readonly string Install = Path.Combine(Root, "stubs", "openlab", "install") + Path.DirectorySeparatorChar;
        internal static readonly string[] Logon = { "-u", "admin", "-k", "openlab" };

        private Process Server;
        /// <summary>
        /// Set on the thread that reads the server's output and read by the constructor's loop;
        /// once true it stays true because of |=.
        /// </summary>
        private volatile bool IsListening;

        public TServer()
        {
            // Takes the most recently written of the Debug and Release builds, and First throws
            // when neither exists.
            string dll = new[] { "Debug", "Release" }.Select(c => Path.Combine(Root, "stubs", "openlab", "server", "bin", c, "net10.0", "OpenLabServer.dll"))
                .Where(File.Exists).OrderByDescending(File.GetLastWriteTimeUtc).First();
            var timer = Stopwatch.StartNew();
            while (!IsListening)
            {
                if (timer.Elapsed > TimeSpan.FromMinutes(3))
                    throw new TimeoutException("The OpenLab server stand-in did not start (ports 443 and 52088 busy?)");
                // A server that has exited is started again on the next pass, every 500 ms, until
                // one reports listening or three minutes pass.
                if (Server == null || Server.HasExited)
                {
                    Server = new Process { StartInfo = new ProcessStartInfo("dotnet", $"\"{dll}\" \"{Path.Combine(Root, "stubs", "openlab", "data")}\"")
                        { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true } };
                    Server.OutputDataReceived += (s, e) => IsListening |= e.Data?.Contains("Application started") == true;
                    Server.Start();
                    // Both streams are read asynchronously so the child never blocks on a full
                    // pipe, but only standard output is checked for the start message.
                    Server.BeginOutputReadLine();
                    Server.BeginErrorReadLine();
                }
                Thread.Sleep(500);
            }
        }

        public void Dispose()
        {
            // The server is killed only while it still runs, and the fixture then waits for it to
            // end either way.
            if (!Server.HasExited)
                Server.Kill();
            Server.WaitForExit();
        }

        private static string FindRoot(string aPath)
        {
            return File.Exists(Path.Combine(aPath, "mcds.sln")) ? aPath : FindRoot(Path.GetDirectoryName(aPath.TrimEnd(Path.DirectorySeparatorChar)));
        }

        /// <summary>
        /// Runs Program.Main in this process with the install folder registered; returns the exit
        /// code and what went to the console.
        /// </summary>
        internal static (int Code, string Out) Run(params string[] aArgs)
        {
            // Registering the install folder first means Main does not ask for it. RunMain skips
            // this step for the interactive test, which must see that window.
            WindowsRegistry.UpdateKey(WindowsRegistry.cKeyAgilentPath, Install);
            return RunMain(aArgs);
        }

        internal static (int Code, string Out) RunMain(params string[] aArgs)
        {
            var output = new StringWriter();
            // Out and Error both go into the same writer, and both are restored in finally.
            var (stdOut, stdErr) = (Console.Out, Console.Error);
            Console.SetOut(output);
            Console.SetError(output);
            try
            {
                // As at the start of a process.
                Environment.ExitCode = 0;
                // Static state lasts from one run to the next in the same process, so the exit
                // code and the logger's interactive flag are reset on every run.
                TLogger.isInteractive = false;
                return ((int)typeof(TOptions).Assembly.EntryPoint.Invoke(null, new object[] { aArgs }), output.ToString());
            }
            finally
            {
                Console.SetOut(stdOut);
                Console.SetError(stdErr);
            }
        }

        /// <summary>
        /// A new empty output folder.
        /// </summary>
        internal static string NewFolder()
        {
            string path = Path.Combine(Path.GetTempPath(), "openlab2mcds-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        internal static string[] Files(string aFolder)
        {
            // Returns paths relative to the folder with '/' separators, sorted, so tests can
            // compare them against fixed lists.
            return Directory.GetFiles(aFolder, "*.tornero", SearchOption.AllDirectories)
                .Select(f => f.Substring(aFolder.Length + 1).Replace('\\', '/')).OrderBy(f => f).ToArray();
        }
    }

    /// <summary>
    /// Every class marked with this collection name shares one TServer, created before its first
    /// test and disposed after its last.
    /// </summary>
    [CollectionDefinition("OpenLab server")]
    public class TServerCollection : ICollectionFixture<TServer>
    {
    }

    /// <summary>
    /// Reads a TORNERO file as TSequence, TInjection and the channel writers lay it out, and
    /// checks that nothing is left over.
    /// </summary>
    internal class TTorneroFile
    {
        internal byte[] Header;
        internal Dictionary<string, object> Tornero, Sequence, Injection;
        internal string SequenceName, InjectionName;
        /// <summary>
        /// Count is the number of points for type 2 channels and the number of records for any
        /// other type.
        /// </summary>
        internal List<(string Name, char Type, int Count, Dictionary<string, object> Metadata)> Channels = new List<(string, char, int, Dictionary<string, object>)>();

        internal TTorneroFile(string aPath)
        {
            var r = new BinaryReader(new MemoryStream(File.ReadAllBytes(aPath)));
            Header = r.ReadBytes(16);
            Block(r);
            Tornero = Metadata(r);
            // The two ints after the metadata block must both be 1, and the sequence name follows
            // them; the injection name is read the same way below.
            Assert.Equal(1, r.ReadInt32());
            Assert.Equal(1, r.ReadInt32());
            SequenceName = Text(r);
            Block(r);
            Sequence = Metadata(r);
            Assert.Equal(1, r.ReadInt32());
            Assert.Equal(1, r.ReadInt32());
            InjectionName = Text(r);
            Block(r);
            Injection = Metadata(r);
            int channels = r.ReadInt32();
            for (int i = 1; i <= channels; i++)
            {
                // Channels are numbered from 1, and each number must match its position.
                Assert.Equal(i, r.ReadInt32());
                string name = Text(r);
                Block(r);
                char type = (char)r.ReadByte();
                var metadata = Metadata(r);
                int count;
                // Type 2 channels carry a second metadata block (discarded here), then the point
                // count, then 16 bytes per point. Other types hold numbered records, each with
                // metadata, a double and a length-prefixed run of 16-byte items.
                if (type == '\u0002')
                {
                    Metadata(r);
                    count = r.ReadInt32();
                    r.ReadBytes(count * 16);
                }
                else
                {
                    count = r.ReadInt32();
                    for (int s = 1; s <= count; s++)
                    {
                        Assert.Equal(s, r.ReadInt32());
                        Metadata(r);
                        r.ReadDouble();
                        r.ReadBytes(r.ReadInt32() * 16);
                    }
                }
                Block(r);
                Channels.Add((name, type, count, metadata));
            }
            // After the last channel, three more zero blocks close the file, and the final check
            // fails if any byte is left over.
            Block(r);
            Block(r);
            Block(r);
            Assert.Equal(r.BaseStream.Length, r.BaseStream.Position);
        }

        private static void Block(BinaryReader r)
        {
            Assert.Equal(0, r.ReadInt32());
        }

        private static string Text(BinaryReader r)
        {
            // A string is a 4-byte length followed by that many UTF-8 bytes.
            return Encoding.UTF8.GetString(r.ReadBytes(r.ReadInt32()));
        }

        private static Dictionary<string, object> Metadata(BinaryReader r)
        {
            var metadata = new Dictionary<string, object>();
            for (int n = r.ReadInt32(); n > 0; n--)
            {
                string key = Text(r);
                byte type = r.ReadByte();
                // The type byte picks the value: 0 a string, 1 a single byte, 4 an int, anything
                // else a double. A repeated key keeps its last value.
                metadata[key] = type == 0 ? Text(r) : type == 1 ? r.ReadByte() : type == 4 ? r.ReadInt32() : (object)r.ReadDouble();
            }
            return metadata;
        }
    }
}
