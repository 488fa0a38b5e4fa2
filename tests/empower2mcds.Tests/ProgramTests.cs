/*
 * Checks empower2mcds through TestData.Run and Data.Batch, with exit codes and files under
 * Data.Out. Exported files are not parsed; TestData.Holds checks whether given values appear in
 * the file's bytes. Other tests call TOptions.Configure, the Tornero metadata writer and the
 * project tree directly. One test drives FormMain and FormSelection with a WinForms timer on the
 * dialog's own message loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;

namespace empower2mcds.Tests
{
    /// <summary>
    /// xUnit creates a new instance for every test, so each test gets its own TestData, which
    /// Dispose removes afterwards.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        readonly TestData Data = new TestData();

        public void Dispose() => Data.Dispose();

        /// <summary>
        /// Reads an exported file by its path relative to the output folder.
        /// </summary>
        byte[] Exported(string aFile) => File.ReadAllBytes(Path.Combine(Data.Out, aFile));

        /// <summary>
        /// These options need no data and no logon; the expected text only has to appear in the
        /// output.
        /// </summary>
        [Theory]
        [InlineData("--product-name", "empower2mcds")]
        [InlineData("--display-output-codes", "   -111: Fatal error")]
        [InlineData("--help", "--sample-sets")]
        public void InformationalOptions(string aOption, string aExpected)
        {
            var (code, output) = TestData.Run(aOption);
            Assert.Equal(0, code);
            Assert.Contains(aExpected, output);
        }

        /// <summary>
        /// The runtime starts the entry point on a single-threaded apartment only when the entry point itself says so.
        /// </summary>
        [Fact]
        public void EntryPointIsSingleThreadedApartment() =>
            Assert.NotEmpty(typeof(TOptions).Assembly.EntryPoint.GetCustomAttributes(typeof(STAThreadAttribute), false));

        [Theory]
        [InlineData("db.json", 0)]
        [InlineData("missing.json", -1)]
        public void TestModeChecksTheToolkitLoads(string aDatabase, int aExpected)
        {
            // The variable points at an existing or a missing database file: test mode gives 0
            // when it loads and -1 when it does not.
            Environment.SetEnvironmentVariable("EMPOWER_DATABASE", Path.Combine(Data.Root, aDatabase));
            Assert.Equal(aExpected, TestData.Run("--test").Item1);
        }

        [Fact]
        public void BatchExportsProjectAndSubProject()
        {
            string exchange = Path.Combine(Data.Root, "exchange.json");
            string log = Path.Combine(Data.Root, "run.log");
            // Item1 is the exit code.
            Assert.Equal(0, Data.Batch("-p", "P", "-e", exchange, "-l", log).Item1);

            // Three injections in P and one in P/Sub give four files, listed in sorted order.
            Assert.Equal(new[] { "P/Alpha_1__11.tornero", "P/Beta_2__12.tornero", "P/Gamma_1__13.tornero", "P/Sub/Delta_1__21.tornero" }, Data.Files());
            byte[] file = Exported("P/Alpha_1__11.tornero");
            // The first ten bytes must match this fixed header.
            Assert.Equal(new byte[] { 4, 0, 0, 0, (byte)'M', 1, 0, 0, (byte)'E', (byte)'m' }, file.Take(10));
            Assert.True(TestData.Holds(file, "ProjectName", (byte)0, "P"));
            Assert.True(TestData.Holds(file, "SetA", 0, 1, "SampleSetName", (byte)0, "SetA"));
            Assert.True(TestData.Holds(file, "Alpha|1|1:A,1"));
            // Id 11 is stored with tag 4 and matches the number at the end of the file name.
            Assert.True(TestData.Holds(file, "InjectionId", (byte)4, 11));
            JObject exchangeJson = JObject.Parse(File.ReadAllText(exchange));
            Assert.Equal(4, exchangeJson["tornero_files"].Count());
            // directories lists each folder written to, here P and P/Sub relative to Out.
            Assert.Equal(new[] { "P", "P/Sub" }, exchangeJson["directories"].Select(d => ((string)d).Substring(Data.Out.Length + 1)));
            // Compared exactly as Path.Combine builds it, with no separators replaced.
            Assert.Equal(Path.Combine(Data.Out, "P"), (string)exchangeJson["common_deepest_directory"]);
            Assert.True(File.Exists(log));
        }

        /// <summary>
        /// Chromatogram (time, response), PDA spectra (wavelengths, intensities) and MS spectra (m/z, intensities):
        /// raw spectra, or with -c the spectra from the 3D data without the m/z the scan lacks.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void BatchWritesEveryChannelKind(bool aCentroid)
        {
            // Both runs export only the injection in vial 1:A,1; -c only changes how the spectra
            // are taken.
            Assert.Equal(0, (aCentroid ? Data.Batch("-p", "P", "-v", "1:A,1", "-c") : Data.Batch("-p", "P", "-v", "1:A,1")).Item1);

            byte[] file = Exported("P/Alpha_1__11.tornero");
            Assert.True(TestData.Holds(file, 3, 0f, 1f, 2f, 1f, 5f, 2f));
            Assert.True(TestData.Holds(file, 0f, 2, 200f, 300f, 1f, 2f));
            Assert.True(TestData.Holds(file, 1f, 2, 100f, 300f, 6f, 8f));
            // The TorneroCentroid entry is present only when -c is given.
            Assert.Equal(aCentroid, TestData.Holds(file, "TorneroCentroid"));
        }

        [Theory]
        [InlineData("-s", "SetB", "P/Gamma_1__13.tornero")]
        [InlineData("-n", "Bet", "P/Beta_2__12.tornero")]
        [InlineData("-v", "1:A,1", "P/Alpha_1__11.tornero")]
        [InlineData("-i", "2", "P/Beta_2__12.tornero")]
        public void FiltersNarrowTheExport(string aOption, string aValue, string aExpected)
        {
            // Each filter alone, together with -p P, leaves exactly one file.
            Assert.Equal(0, Data.Batch("-p", "P", aOption, aValue).Item1);
            Assert.Equal(new[] { aExpected }, Data.Files());
        }

        /// <summary>
        /// TMD channels and channels of an unsupported type are left out; the injection is still exported.
        /// </summary>
        [Theory]
        [InlineData("1:A,1", "P/Alpha_1__11.tornero", "TMD Flow")]
        [InlineData("2:B,1", "P/Gamma_1__13.tornero", "Odd")]
        public void ChannelsLeftOut(string aVial, string aFile, string aChannel)
        {
            // The chosen vial's injection is still exported with its UV 254 channel, and the
            // left-out channel's name appears nowhere in the file.
            Assert.Equal(0, Data.Batch("-p", "P", "-v", aVial).Item1);
            byte[] file = Exported(aFile);
            Assert.True(TestData.Holds(file, "UV 254"));
            Assert.False(TestData.Holds(file, aChannel));
        }

        /// <summary>
        /// The rows cover a missing output folder or project, an -i value that is refused, a wrong
        /// key, an unknown project, an invalid name regex, and a name filter matching nothing. Each
        /// ends with -1 and writes no file.
        /// </summary>
        [Theory]
        [InlineData("-b", "-p", "P")]
        [InlineData("-b", "-o", "{out}")]
        [InlineData("-b", "-o", "{out}", "-p", "P", "-i", "1|a")]
        [InlineData("-b", "-o", "{out}", "-p", "P", "-u", "u", "-k", "bad", "-d", "SVC")]
        [InlineData("-b", "-o", "{out}", "-p", "Q", "-u", "u", "-k", "pw", "-d", "SVC")]
        [InlineData("-b", "-o", "{out}", "-p", "P", "-u", "u", "-k", "pw", "-d", "SVC", "-n", "Alpha|[")]
        [InlineData("-b", "-o", "{out}", "-p", "P", "-u", "u", "-k", "pw", "-d", "SVC", "-n", "Zeta")]
        public void ErrorsEndWithMinusOne(params string[] aArgs)
        {
            Assert.Equal(-1, TestData.Run(aArgs.Select(a => a.Replace("{out}", Data.Out)).ToArray()).Item1);
            Assert.Empty(Data.Files());
        }

        [Theory]
        [InlineData("out", null)]
        [InlineData(null, "P")]
        public void BatchOptionsNeedFolderAndProject(string aFolder, string aProject)
        {
            // Configure adds exactly one error message when either the folder or the project is
            // missing.
            TOptions options = new TOptions(false, true, false, new TOptions.OptFileSystem { Folder = aFolder },
                new TOptions.OptAuthentication(), new TOptions.OptEmpowerFilter { Project = aProject });
            options.Configure();
            Assert.Single(options.ErrorMessages);
        }

        [Fact]
        public void ExistingFilesAreKeptUnlessOverwrite()
        {
            // The first run writes only Beta. The second, without -w, keeps Beta untouched (same
            // write time), adds the other three and returns 2. The third finds all four files and
            // returns -1; with -w they are rewritten and the run returns 0.
            Data.Batch("-p", "P", "-i", "2");
            DateTime written = File.GetLastWriteTimeUtc(Path.Combine(Data.Out, "P/Beta_2__12.tornero"));
            Assert.Equal(2, Data.Batch("-p", "P").Item1);
            Assert.Equal(written, File.GetLastWriteTimeUtc(Path.Combine(Data.Out, "P/Beta_2__12.tornero")));
            Assert.Equal(4, Data.Files().Length);
            Assert.Equal(-1, Data.Batch("-p", "P").Item1);
            Assert.Equal(0, Data.Batch("-p", "P", "-w").Item1);
        }

        [Fact]
        public void NullMetadataIsWrittenAsEmptyString()
        {
            MemoryStream stream = new MemoryStream();
            // A null value is written as tag 0 with a string length of 0.
            new Tornero.TTypedMetadata<string>("Key", null).Write(new BinaryWriter(stream));
            Assert.True(TestData.Holds(stream.ToArray(), "Key", (byte)0, 0));
        }

        [Fact]
        public void BuildTreeFromBackslashPaths()
        {
            var tree = new Tornero.TProject();
            // Backslash paths form two roots, A holding B and C, and D holding E; D is created
            // from "D\E" alone. Find on an unknown path returns a node with an empty Name rather
            // than null.
            tree.BuildTree(new List<string> { "A", @"A\B", @"A\C", @"D\E" });
            Assert.Equal(2, tree.Count);
            Assert.Equal(new[] { "B", "C" }, tree.Find(new List<string> { "A" }).SubProjects.Select(p => p.Name));
            Assert.Equal("E", tree.Find(new List<string> { "D", "E" }).Name);
            Assert.Equal("", tree.Find(new List<string> { "A", "X" }).Name);
        }

        /// <summary>
        /// FormMain runs the export, which opens FormSelection; a timer on the window's loop fills FormSelection as a
        /// user would (a wrong password first), exports one chosen injection or cancels, then closes FormMain.
        /// </summary>
        [Theory]
        [InlineData("buttonExport", 0, new[] { "P/Beta_2__12.tornero" })]
        [InlineData("buttonCancel", 1, new string[0])]
        public void InteractiveExport(string aButton, int aExpected, string[] aFiles)
        {
            TOptions options = new TOptions(false, false, false, new TOptions.OptFileSystem(),
                new TOptions.OptAuthentication { User = "u" }, new TOptions.OptEmpowerFilter());
            FormMain main = new FormMain(options);
            string logonError = null;
            // Finds a control by name anywhere below the form; indexing [0] throws when no control
            // has that name.
            T Find<T>(Form aForm, string aName) => (T)(object)aForm.Controls.Find(aName, true)[0];

            // A WinForms Timer ticks on the thread running ShowDialog's loop, so the handler can
            // touch both forms without Invoke.
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                FormSelection selection = Application.OpenForms.OfType<FormSelection>().FirstOrDefault(f => f.Visible);
                if (selection != null)
                {
                    // The timer is stopped while the form is filled in and restarted after the
                    // last click, so no other tick runs the handler in between.
                    timer.Stop();
                    Find<TextBox>(selection, "textBoxPassword").Text = "bad";
                    Find<Button>(selection, "buttonConnect").PerformClick();
                    // The message is read right after the failed connect and before the right
                    // password is entered.
                    logonError = Find<Label>(selection, "labelMessage").Text;
                    Find<TextBox>(selection, "textBoxPassword").Text = "pw";
                    Find<Button>(selection, "buttonConnect").PerformClick();
                    TreeView tree = Find<TreeView>(selection, "treeViewProjects");
                    // Picks the first project, type index 1 and the injection named Beta before
                    // setting the output folder.
                    tree.SelectedNode = tree.Nodes[0];
                    Find<ComboBox>(selection, "comboBoxType").SelectedIndex = 1;
                    Find<ListView>(selection, "listViewInjections").Items.Cast<ListViewItem>().First(i => i.Text == "Beta").Selected = true;
                    Find<TextBox>(selection, "textBoxDirectory").Text = Data.Out;
                    Find<Button>(selection, aButton).PerformClick();
                    // Restarted so later ticks wait for FormMain's Close button to become enabled,
                    // which marks the run as finished.
                    timer.Start();
                }
                else if (Find<Button>(main, "buttonClose").Enabled)
                {
                    timer.Stop();
                    // Closing FormMain returns from ShowDialog, so the assertions run only after
                    // the export.
                    main.Close();
                }
            };
            timer.Start();
            main.ShowDialog();
            timer.Dispose();

            Assert.Equal("Invalid user name or password", logonError);
            // Cancel gives 1 and no file; Export gives 0 and only Beta's file.
            Assert.Equal(aExpected, main.ReturnCode);
            Assert.Equal("Return code: " + aExpected, Find<Label>(main, "labelReturnCode").Text);
            Assert.Equal(aFiles, Data.Files());
        }
    }
}
