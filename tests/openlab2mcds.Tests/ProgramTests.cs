/*
 * Runs the program end to end through its entry point against the shared server fixture. The tests
 * cover informational options, test mode, batch exports with their selection options, and one
 * interactive session through the Windows Forms windows. Batch results are checked by listing the
 * exported files and parsing them with TTorneroFile. The interactive result is compared with a
 * batch export of the same injection. The interactive test runs Main on its own STA thread,
 * reaches its controls only through the form's Invoke and BeginInvoke, and polls with WaitFor
 * until each window or state appears.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;

namespace openlab2mcds.Tests
{
    /// <summary>
    /// One test per job of openlab2mcds, through Program.Main, on the OpenLab stand-ins.
    /// </summary>
    [Collection("OpenLab server")]
    public class ProgramTests
    {
        /// <summary>
        /// The arguments hold no logon, so these options have to succeed without one.
        /// </summary>
        [Theory]
        [InlineData("--product-name", "openlab2mcds")]
        [InlineData("--display-output-codes", "   -111: Fatal error")]
        [InlineData("--help", "--folders <folders>")]
        public void InformationalOptionPrintsAndExitsZero(string aOption, string aExpected)
        {
            var (code, output) = TServer.Run(aOption);

            Assert.Equal(0, code);
            Assert.Contains(aExpected, output);
        }

        [Fact]
        public void TestModeExportsNothing()
        {
            string folder = TServer.NewFolder();

            // The --test run gets a full logon and selection, yet it must leave the output folder
            // empty while still printing the product line.
            var (code, output) = TServer.Run(TServer.Logon.Concat(new[] { "--test", "-b", "-p", "Demo", "-o", folder }).ToArray());

            // The console output is the failure message, so a non-zero code shows what the program
            // printed.
            Assert.True(0 == code, output);
            Assert.Contains("Product: openlab282mcds", output);
            Assert.Empty(Directory.GetFileSystemEntries(folder));
        }

        [Fact]
        public void BatchExportWritesOneFilePerInjectionTheExchangeAndTheLog()
        {
            string folder = TServer.NewFolder();
            string exchange = Path.Combine(folder, "exchange.json"), log = Path.Combine(folder, "run.log");

            var (code, _) = TServer.Run(TServer.Logon.Concat(new[] { "-b", "-p", "Demo", "-o", folder, "-e", exchange, "-l", log }).ToArray());

            Assert.Equal(0, code);
            // The six files follow the project's tree: folders become subfolders, and each
            // sequence becomes a further folder. A second injection named Check-1 in the same
            // folder gets the suffix _2 instead of replacing the first.
            Assert.Equal(new[] { "Demo/SeqB/RawUV-1.tornero", "Demo/Single-1.tornero", "Demo/Sub/SeqA/Mix-1.tornero", "Demo/Sub/SeqA/Std-1.tornero", "Demo/Sub2/Deep/SeqC/Check-1.tornero", "Demo/Sub2/Deep/SeqC/Check-1_2.tornero" }, TServer.Files(folder));

            var std = new TTorneroFile(Path.Combine(folder, "Demo", "Sub", "SeqA", "Std-1.tornero"));
            // The first 16 bytes of the file must match exactly, before TTorneroFile reads any
            // block.
            Assert.Equal(new byte[] { 4, 0, 0, 0, 0x4d, 1, 0, 0, 0x4f, 0x70, 4, 8, 2, 2, 0x20, 0x22 }, std.Header);
            Assert.Equal(("SeqA", "Std-1"), (std.SequenceName, std.InjectionName));
            Assert.Equal(("admin", "Demo", "Sub"), (std.Tornero["Username"], std.Tornero["Project"], std.Tornero["Subdirectory"]));
            Assert.Equal("admin", std.Sequence["Acquisition.Username"]);
            Assert.Equal(("Std", "Vial 1", "LC-1", "Gradient.amx"), (std.Injection["Sample.Name"], std.Injection["Sample.Location"], std.Injection["Sample.Instrument.Name"], std.Injection["AcquisitionMethod.Name"]));
            // Count means the number of 16-byte points for type 2 channels and the number of
            // spectrum records for type 4 channels, as TTorneroFile reads them. Here DAD1 Spectra
            // holds 6 records, and the pressure and temperature traces hold 11 points each.
            Assert.Equal(new[] { ("DAD1 A, Sig=254", '\u0002', 21), ("DAD1 B, Sig=210", '\u0002', 21), ("MSD1 TIC, MS File", '\u0002', 21), ("Pressure", '\u0002', 11), ("Temperature", '\u0002', 11), ("DAD1 Spectra", '\u0004', 6), ("MS TIC, positive scan 100-500", '\u0004', 21) },
                std.Channels.Select(c => (c.Name, c.Type, c.Count)));
            // Chromatograms and traces carry TORNERO.Type, while the detector key is spelled
            // Detector.Type on one spectra channel and DetectorType on the other.
            Assert.Equal(("Chromatogram", "Trace", "Dad", "Ms"), (std.Channels[0].Metadata["TORNERO.Type"], std.Channels[3].Metadata["TORNERO.Type"], std.Channels[5].Metadata["Detector.Type"], std.Channels[6].Metadata["DetectorType"]));

            var raw = new TTorneroFile(Path.Combine(folder, "Demo", "SeqB", "RawUV-1.tornero"));
            Assert.Equal(("DAD1 raw UV", '\u0004', 8), (raw.Channels[3].Name, raw.Channels[3].Type, raw.Channels[3].Count));
            // The raw UV channel's NumberOfRecords metadata equals the 8 records that TTorneroFile
            // counted for it.
            Assert.Equal(("UVVis", "Spectra", 8), (raw.Channels[3].Metadata["DetectorType"], raw.Channels[3].Metadata["TypeOfSignal"], raw.Channels[3].Metadata["NumberOfRecords"]));

            var single = new TTorneroFile(Path.Combine(folder, "Demo", "Single-1.tornero"));
            Assert.Equal(("Single Sample", 6), (single.SequenceName, single.Channels.Count));

            // SeqC: a chromatogram and a spectra matrix with no detector; two samples with an injection Check-1 each.
            var check = new TTorneroFile(Path.Combine(folder, "Demo", "Sub2", "Deep", "SeqC", "Check-1.tornero"));
            Assert.Equal(new[] { "DAD1 A, Sig=254", "Imported signal" }, check.Channels.Select(c => c.Name));
            Assert.Equal("Check sample, repeated", new TTorneroFile(Path.Combine(folder, "Demo", "Sub2", "Deep", "SeqC", "Check-1_2.tornero")).Injection["Sample.Description"]);

            var json = JObject.Parse(File.ReadAllText(exchange));
            // The exchange file has one entry per exported file. Its deepest common directory is
            // the project folder under the output folder, written with forward slashes.
            Assert.Equal(6, json["tornero_files"].Count());
            Assert.Equal(Path.Combine(folder, "Demo").Replace('\\', '/'), (string)json["common_deepest_directory"]);
            // The skipped injection is written to the log file even though the run as a whole ends
            // with 0.
            Assert.Contains("Injection Blank-1 has no linked processing method: skipping injection.", File.ReadAllText(log));
        }

        [Fact]
        public void BatchExportGivesEachSubFolderOneSubdirectoryEntry()
        {
            string folder = TServer.NewFolder();
            string nested = Path.Combine(folder, "Demo", "Sub2", "Deep", "SeqC", "Check-1.tornero");

            TServer.Run(TServer.Logon.Concat(new[] { "-b", "-p", "Demo", "-o", folder }).ToArray());

            // Subdirectory holds the folder path below the project joined with '/', so a two-level
            // folder gives Sub2/Deep.
            Assert.Equal("Sub", new TTorneroFile(Path.Combine(folder, "Demo", "Sub", "SeqA", "Std-1.tornero")).Tornero["Subdirectory"]);
            Assert.Equal("Sub2/Deep", new TTorneroFile(nested).Tornero["Subdirectory"]);
            // The binary file is read as text only to count the key. Exactly one match means the
            // nested path is stored as a single entry, not one per level.
            Assert.Single(Regex.Matches(File.ReadAllText(nested), "Subdirectory"));
        }

        /// <summary>
        /// -f picks a folder, -s a sequence, and -i a regular expression on injection names. The -i
        /// case expects exit code 2 while still writing the two matching files.
        /// </summary>
        [Theory]
        [InlineData("-f", "Sub", 0, "Demo/Sub/SeqA/Mix-1.tornero|Demo/Sub/SeqA/Std-1.tornero")]
        [InlineData("-s", "SeqB", 0, "Demo/SeqB/RawUV-1.tornero")]
        [InlineData("-i", "^Std|^Single", 2, "Demo/Single-1.tornero|Demo/Sub/SeqA/Std-1.tornero")]
        public void BatchExportSelectsFolderSequencesAndInjections(string aOption, string aValue, int aCode, string aFiles)
        {
            string folder = TServer.NewFolder();

            var (code, _) = TServer.Run(TServer.Logon.Concat(new[] { "-b", "-p", "Demo", "-o", folder, aOption, aValue }).ToArray());

            Assert.Equal(aCode, code);
            Assert.Equal(aFiles.Split('|'), TServer.Files(folder));
        }

        [Fact]
        public void InteractiveExportAsksForTheInstallFolderLogsOnAndWritesTheSelection()
        {
            string folder = TServer.NewFolder();
            // An empty install path makes the program open the install folder window first. The
            // last directory becomes the output folder, and automatic closing lets Main return
            // once the export finishes.
            WindowsRegistry.UpdateKey(WindowsRegistry.cKeyAgilentPath, "");
            WindowsRegistry.UpdateKey(WindowsRegistry.cKeyLastDirectory, folder);
            WindowsRegistry.UpdateKey(WindowsRegistry.cKeyLastSelectionType, "2");
            WindowsRegistry.UpdateKey(WindowsRegistry.cKeyOverwrite, false.ToString());
            WindowsRegistry.UpdateKey(WindowsRegistry.cKeyAutomaticallyClose, true.ToString());
            // int.MinValue shows that the UI thread has not yet assigned the exit code.
            int code = int.MinValue;
            // The thread below stands in for the process's main thread, which is STA only when the
            // real entry point carries [STAThread].
            Assert.NotNull(typeof(TOptions).Assembly.EntryPoint.GetCustomAttributes(typeof(STAThreadAttribute), false).SingleOrDefault());
            // The thread is a background thread, so a window left hanging cannot keep the test
            // process alive after the Join times out.
            var main = new Thread(() => code = TServer.RunMain().Code) { IsBackground = true };
            main.SetApartmentState(ApartmentState.STA);
            main.Start();

            var agilent = WaitForForm(f => f is FormAgilentPath);
            var ok = Find<Button>(agilent, "buttonOK");
            // OK stays disabled until a path is typed. Even reading Enabled goes through Invoke,
            // because the controls belong to the STA thread.
            Assert.False(Call(agilent, () => ok.Enabled));
            Call(agilent, () => Find<TextBox>(agilent, "textBoxPath").Text = TServer.Install);
            Assert.True(Call(agilent, () => ok.Enabled));
            // The click is posted with BeginInvoke, so the test thread does not wait for whatever
            // the click goes on to run on the UI thread.
            agilent.BeginInvoke((Action)(() => ok.PerformClick()));

            var formMain = WaitForForm(f => f is FormMain);
            var log = Find<TextBox>(formMain, "textBoxLog");
            Call(formMain, () => Find<TextBox>(formMain, "textBoxUser").Text = "admin");
            Call(formMain, () => Find<TextBox>(formMain, "textBoxPassword").Text = "wrong");
            formMain.BeginInvoke((Action)(() => Find<Button>(formMain, "buttonLogin").PerformClick()));
            // A wrong password comes first: the failure must reach the log, and the same form must
            // accept a second try.
            WaitFor(() => Call(formMain, () => log.Text).Contains("Login failed: Invalid user name or password."));
            Call(formMain, () => Find<TextBox>(formMain, "textBoxPassword").Text = "openlab");
            formMain.BeginInvoke((Action)(() => Find<Button>(formMain, "buttonLogin").PerformClick()));

            var selection = WaitForForm(f => f is FormSelection);
            var tree = Find<TreeView>(selection, "treeViewDataSelection");
            var list = Find<ListView>(selection, "listViewInjections");
            // The selection window fills its tree and its injection list after it appears, so the
            // test waits until both hold items and the tree is enabled.
            WaitFor(() => Call(selection, () => tree.Enabled && tree.Nodes.Count > 0 && list.Items.Count > 0));
            Assert.Equal(new[] { "Demo", "Empty" }, Call(selection, () => Find<ComboBox>(selection, "comboBoxCurrentProject").Items.Cast<string>().ToArray()));
            Assert.Equal("Single-1", Call(selection, () => list.Items[0].SubItems[1].Text));
            // Nodes[0] is the project; its first child is the Sub folder with SeqA below it, and
            // its third child is SeqB.
            var sub = Call(selection, () => tree.Nodes[0].Nodes[0]);
            Assert.Equal(("Sub", "SeqA", "SeqB"), Call(selection, () => (sub.Text, sub.Nodes[0].Text, tree.Nodes[0].Nodes[2].Text)));
            // A folder whose contents fail to load (the project data is gone) leaves the tree and project list usable.
            string data = Environment.GetEnvironmentVariable("OPENLAB_DATA");
            // Pointing the data environment variable at an empty folder makes loading the Sub
            // folder's contents fail. The variable is set back before the next selection.
            Environment.SetEnvironmentVariable("OPENLAB_DATA", TServer.NewFolder());
            selection.BeginInvoke((Action)(() => tree.SelectedNode = sub));
            WaitFor(() => Call(selection, () => tree.Enabled && list.Items.Count == 0 && Find<ComboBox>(selection, "comboBoxCurrentProject").Enabled));
            Environment.SetEnvironmentVariable("OPENLAB_DATA", data);
            // SeqA holds Mix-1 and Std-1, so the list must show two injections before Std-1 is
            // chosen.
            Call(selection, () => tree.SelectedNode = sub.Nodes[0]);
            WaitFor(() => Call(selection, () => tree.Enabled && list.Items.Count == 2));
            Call(selection, () => list.Items.Cast<ListViewItem>().First(i => i.SubItems[1].Text == "Std-1").Selected = true);
            var export = Find<Button>(selection, "buttonExport");
            Assert.True(Call(selection, () => export.Enabled));
            selection.BeginInvoke((Action)(() => export.PerformClick()));

            // FormMain closes by itself once the export has run (AutomaticallyClose).
            Assert.True(main.Join(TimeSpan.FromSeconds(90)));
            Assert.Equal(0, code);
            // Both the value Main returned and the form's own return code must be 0, and the
            // install path typed into the first window must have been saved to the registry.
            Assert.Equal(0, FormMain.Instance.ReturnCode);
            Assert.Contains("Return code: 0", log.Text);
            Assert.Equal(TServer.Install, WindowsRegistry.GetValue(WindowsRegistry.cKeyAgilentPath));
            Assert.Equal(new[] { "Demo/Sub/SeqA/Std-1.tornero" }, TServer.Files(folder));

            string batch = TServer.NewFolder();
            // A batch export of the same single injection goes into a second folder. Its injection
            // metadata and channels must match the interactive file, which differs only where it
            // carries the Interactive flag.
            TServer.Run(TServer.Logon.Concat(new[] { "-b", "-p", "Demo", "-o", batch, "-f", "Sub", "-s", "SeqA", "-i", "Std" }).ToArray());
            var (interactive, batchFile) = (new TTorneroFile(Path.Combine(folder, "Demo", "Sub", "SeqA", "Std-1.tornero")), new TTorneroFile(Path.Combine(batch, "Demo", "Sub", "SeqA", "Std-1.tornero")));
            Assert.Equal(batchFile.Injection, interactive.Injection);
            Assert.Equal(batchFile.Channels.Select(c => (c.Name, c.Count)), interactive.Channels.Select(c => (c.Name, c.Count)));
            Assert.Equal("True", interactive.Tornero["Interactive"]);
        }

        /// <summary>
        /// Searches child controls at every depth, and Single throws when the name is missing or
        /// appears twice.
        /// </summary>
        private static T Find<T>(Form aForm, string aName) where T : Control
        {
            return Call(aForm, () => (T)aForm.Controls.Find(aName, true).Single());
        }

        /// <summary>
        /// Invoke runs the function on the thread that owns the form, blocks until it returns, and
        /// hands back its result as an object.
        /// </summary>
        private static T Call<T>(Form aForm, Func<T> aFunc)
        {
            return (T)aForm.Invoke(aFunc);
        }

        private static Form WaitForForm(Func<Form, bool> aMatch)
        {
            Form form = null;
            // OpenForms is copied with ToList because the UI thread can open or close forms while
            // the list is read. A form counts only once its handle exists and it is visible, so
            // Invoke on it can run.
            WaitFor(() => (form = Application.OpenForms.Cast<Form>().ToList().FirstOrDefault(f => f.IsHandleCreated && f.Visible && aMatch(f))) != null);
            return form;
        }

        private static void WaitFor(Func<bool> aCondition)
        {
            // The condition is checked before every 100 ms sleep, and the wait gives up with a
            // TimeoutException after 60 seconds.
            for (var timer = System.Diagnostics.Stopwatch.StartNew(); !aCondition(); Thread.Sleep(100))
            {
                if (timer.Elapsed > TimeSpan.FromSeconds(60))
                    throw new TimeoutException("The window did not get there");
            }
        }
    }
}
