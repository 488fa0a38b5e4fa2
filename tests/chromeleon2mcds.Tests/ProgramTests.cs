/*
 * Runs the chromeleon2mcds entry point end to end through TestVault.Run, which returns the exit
 * code and the captured console text, each time against a fresh vault. The tests cover the
 * informational options, test mode, a batch export read back with TorneroReader and the exchange
 * JSON, and an interactive run. In the interactive run the test thread drives the forms by polling
 * Application.OpenForms, while Main runs on its own thread. The tests share console redirection,
 * the SDK data environment variable, registry keys and open forms across the process, so the
 * assembly attribute turns off parallel test runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace chromeleon2mcds.Tests
{
    /// <summary>One test per job of chromeleon2mcds, through Program.Main.</summary>
    public class ProgramTests
    {
        /// <summary>
        /// User and key options for logging on to the vault that TestVault writes; tests put them
        /// before their own job options.
        /// </summary>
        private static readonly string[] Logon = {"-u", "tester", "-k", "secret"};

        /// <summary>
        /// These options need no vault or logon; the expected text only has to appear somewhere in
        /// the output.
        /// </summary>
        [Theory]
        [InlineData("--product-name", "chromeleon2mcds")]
        [InlineData("--display-output-codes", "   -111: Fatal error")]
        [InlineData("--help", "--data-tree-paths")]
        public void InformationalOptionPrintsAndExitsZero(string aOption, string aExpected)
        {
            var (wCode, wOut) = TestVault.Run(aOption);

            Assert.Equal(0, wCode);
            Assert.Contains(aExpected, wOut);
        }

        [Fact]
        public void TestModeLoadsAndExportsNothing()
        {
            using (var wVault = new TestVault())
            {
                // A complete batch command line plus --test: the run exits with 0 and prints the
                // product line, but the output folder stays empty, so test mode loads without
                // exporting.
                var (wCode, wOut) = TestVault.Run(Logon.Concat(new[] {"--test", "-b", "-d", TestVault.Url, "-t", "Projects", "-o", wVault.Output}).ToArray());

                Assert.Equal(0, wCode);
                Assert.Contains("Product: chromeleon2mcds", wOut);
                Assert.Empty(wVault.Files());
            }
        }

        [Fact]
        public void BatchExportWritesFilesExchangeAndLog()
        {
            using (var wVault = new TestVault())
            {
                var wExchange = Path.Combine(wVault.Root, "exchange.json");
                var wLog = Path.Combine(wVault.Root, "run.log");

                var (wCode, _) = TestVault.Run(Logon.Concat(new[] {"-b", "-d", TestVault.Url, "-t", "Projects", "-o", wVault.Output, "-e", wExchange, "-l", wLog}).ToArray());

                Assert.Equal(0, wCode);
                // Files() sorts the list, so QC_Std_2 comes before Std_1. Blank has no channels
                // and gives no file, and Sub/SeqC shows that subfolders are walked. Each file name
                // is the sequence name, an underscore and the injection name.
                Assert.Equal(new[] {"Projects/SeqA/SeqA_QC_Std_2.tornero", "Projects/SeqA/SeqA_Std_1.tornero", "Projects/SeqB/SeqB_Sample_1.tornero", "Projects/Sub/SeqC/SeqC_C1.tornero"},
                    wVault.Files());

                var wFile = new TorneroReader(Path.Combine(wVault.Output, "Projects", "SeqA", "SeqA_Std_1.tornero"));
                // The first 16 bytes must match this fixed header exactly.
                Assert.Equal(new byte[] {4, 0, 0, 0, 77, 1, 0, 0, 67, 104, 4, 8, 2, 2, 32, 34}, wFile.Header);
                // Parent and Injection are the length-prefixed strings that follow the Tornero and
                // sequence metadata.
                Assert.Equal(("SeqA", "Std_1"), (wFile.Parent, wFile.Injection));
                Assert.Equal("tester", wFile.Tornero["Username"]);
                Assert.Equal("Test Projects/SeqA", wFile.Sequence["Description"]);
                Assert.Equal("A standard sample", wFile.InjectionMetadata["InjectionType"]);
                Assert.Equal(5.0, wFile.InjectionMetadata["InjectionVolume"]);
                // Tag 2 marks a plain signal and tag 4 a channel made of spectra. For tag 4,
                // Points is summed over the spectra: 3 UV spectra of 5 points give 15, and 2 MS
                // scans of 3 points give 6.
                Assert.Equal(new[] {("UV_VIS_1", (byte) 2, 10), ("3DFIELD", (byte) 4, 15), ("MS_1", (byte) 4, 6)},
                    wFile.Channels.Select(c => (c.Name, c.Tag, c.Points)));
                // The signal's x values are i*0.1 for i from 0 to 9, so the maximum is 0.9. It is
                // compared to 9 decimals because 9*0.1 is not exactly 0.9 as a double.
                Assert.Equal(0.9, (double) wFile.Channels[0].Metadata["TimeAxis.Max"], 9);
                Assert.Equal(3, wFile.Channels[1].Spectra.Count);
                Assert.Equal(0.25, wFile.Channels[1].Spectra[0]["IntegrationTime"]);
                // UV spectra carry IntegrationTime but no BasePeakIntensity; the MS scans do carry
                // it.
                Assert.False(wFile.Channels[1].Spectra[0].ContainsKey("BasePeakIntensity"));
                // The second scan (k=1) has intensities 10, 901 and 10, so its base peak is 901
                // and its scan number is 2.
                Assert.Equal((2, 901.0), ((int) wFile.Channels[2].Spectra[1]["ScanNumber"], (double) wFile.Channels[2].Spectra[1]["BasePeakIntensity"]));

                var wJson = JObject.Parse(File.ReadAllText(wExchange));
                Assert.Equal(4, wJson["tornero_files"].Count());
                // The exchange file writes paths with '/', so the expected path is turned the same
                // way. The deepest folder shared by all four files is out/Projects.
                Assert.Equal(Path.Combine(wVault.Output, "Projects").Replace('\\', '/'), (string) wJson["common_deepest_directory"]);
                Assert.Contains("Starting export to TORNERO format", File.ReadAllText(wLog));
            }
        }

        [Fact]
        public void InteractiveExportWritesTheBatchFilesAndShowsTheReturnCode()
        {
            using (var wVault = new TestVault())
            {
                // These keys are written before Main starts, so the interactive run uses them: the
                // output folder of this vault, no overwriting, and the display closing itself when
                // the run is done.
                WindowsRegistry.UpdateKey(WindowsRegistry.cKeyLastDirectory, wVault.Output);
                WindowsRegistry.UpdateKey(WindowsRegistry.cKeyOverwrite, false.ToString());
                WindowsRegistry.UpdateKey(WindowsRegistry.cKeyAutomaticallyClose, true.ToString());
                // int.MinValue shows that Main has not returned yet; the thread overwrites it.
                var wCode = int.MinValue;
                // Without -b, Main runs interactively. WinForms needs an STA thread, and the test
                // thread must stay free to drive the windows. IsBackground stops a hung window
                // from keeping the process alive.
                var wMain = new Thread(() => wCode = TestVault.Run(Logon).Code) {IsBackground = true};
                wMain.SetApartmentState(ApartmentState.STA);
                wMain.Start();

                // The selection window opens the object picker as soon as it is shown.
                var wPicker = WaitForForm(f => f.Text == "Select data");
                var wTree = wPicker.Controls.OfType<TreeView>().Single();
                // The picker fills its tree after it is shown, so the test polls. Every access to
                // a control goes through Invoke onto the UI thread that owns it.
                WaitFor(() => (bool) wPicker.Invoke((Func<bool>) (() => wTree.Nodes.Count > 0)));
                wPicker.Invoke((Action) (() =>
                {
                    foreach (var wNode in Nodes(wTree.Nodes))
                    {
                        // Only the SeqA sequence and the Sample_1 injection end up checked; every
                        // other node is unchecked before the accept button is clicked.
                        wNode.Checked = wNode.Text == "SeqA (sequence)" || wNode.Text == "Sample_1 (injection)";
                    }
                    ((Button) wPicker.AcceptButton).PerformClick();
                }));
                var wSelection = WaitForForm(f => f is FormSelection);
                var wExport = (Button) wSelection.Controls.Find("buttonExport", true).Single();
                // Export is clicked only once the button is enabled, which is polled the same way.
                WaitFor(() => (bool) wSelection.Invoke((Func<bool>) (() => wExport.Enabled)));
                wSelection.Invoke((Action) (() => wExport.PerformClick()));

                // FormDisplay closes by itself (AutomaticallyClose) once the run has finished.
                Assert.True(wMain.Join(TimeSpan.FromSeconds(60)));
                Assert.Equal(0, wCode);
                // FormDisplay.Instance can still be read after the window has closed, so its
                // return code, output text box and status label are checked after Join.
                Assert.Equal(0, FormDisplay.Instance.ReturnCode);
                Assert.Contains("Injection was successfully saved", FormDisplay.Instance.Controls.Find("textBoxOutput", true).Single().Text);
                Assert.Equal("Finished, return code 0", FormDisplay.Instance.Controls.Find("labelStatus", true).Single().Text);
                var wFiles = wVault.Files();
                // SeqA's two injections with channels and SeqB's Sample_1 are written; Blank has
                // no channels and gives no file.
                Assert.Equal(new[] {"Projects/SeqA/SeqA_QC_Std_2.tornero", "Projects/SeqA/SeqA_Std_1.tornero", "Projects/SeqB/SeqB_Sample_1.tornero"}, wFiles);

                var wBatchOutput = Path.Combine(wVault.Root, "batch");
                Directory.CreateDirectory(wBatchOutput);
                // The same sequence is exported in batch into a separate folder, so the two files
                // can be compared; this run's exit code is not checked.
                TestVault.Run(Logon.Concat(new[] {"-b", "-d", TestVault.Url, "-t", "Projects/SeqA", "-o", wBatchOutput}).ToArray());
                // wFiles[1] is Projects/SeqA/SeqA_Std_1.tornero, the injection with all three
                // channel kinds.
                var (wInteractive, wBatch) = (new TorneroReader(Path.Combine(wVault.Output, wFiles[1])), new TorneroReader(Path.Combine(wBatchOutput, wFiles[1])));
                Assert.Equal(wBatch.InjectionMetadata, wInteractive.InjectionMetadata);
                Assert.Equal(wBatch.Channels.Select(c => (c.Name, c.Points)), wInteractive.Channels.Select(c => (c.Name, c.Points)));
                // The interactive file records Interactive as the string "True" in its top
                // metadata.
                Assert.Equal("True", wInteractive.Tornero["Interactive"]);
            }
        }

        /// <summary>
        /// Polls for a visible form whose handle exists and that matches aMatch. ToList copies
        /// OpenForms first, because the UI thread may open or close forms during the scan.
        /// </summary>
        private static Form WaitForForm(Func<Form, bool> aMatch)
        {
            Form wForm = null;
            WaitFor(() => (wForm = Application.OpenForms.Cast<Form>().ToList().FirstOrDefault(f => f.IsHandleCreated && f.Visible && aMatch(f))) != null);
            return wForm;
        }

        private static void WaitFor(Func<bool> aCondition)
        {
            // Up to 300 tries 100 ms apart, about 30 seconds, before a TimeoutException. An
            // InvalidOperationException, such as a collection changing during the scan or a handle
            // not ready yet, counts as "not yet".
            for (var i = 0; i < 300; i++)
            {
                try
                {
                    if (aCondition()) return;
                }
                catch (InvalidOperationException) { }
                Thread.Sleep(100);
            }
            throw new TimeoutException();
        }

        /// <summary>
        /// Flattens the tree depth-first, with each node listed before its children.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<TreeNode> Nodes(TreeNodeCollection aNodes) =>
            aNodes.Cast<TreeNode>().SelectMany(n => new[] {n}.Concat(Nodes(n.Nodes)));
    }
}
