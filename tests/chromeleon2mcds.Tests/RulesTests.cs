/*
 * Checks the rules the exports rest on: mandatory batch options, logon failures, regex injection
 * filters, overwrite handling, which paths batch mode accepts, and the length-prefixed data block.
 * Most tests go through TestVault.Run on a fresh vault. A few call TDataSet.Process or
 * TFolder.Process directly with a TOptions built in code, which skips option parsing and logon. In
 * these tests, 0 means all files were written, 2 a non-critical error, 1 nothing processed, and -1
 * a failure before or instead of any export.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using chromeleon2mcds.Tornero;
using Thermo.Chromeleon.Sdk.Common;
using Thermo.Chromeleon.Sdk.Interfaces.Data;
using Xunit;

namespace chromeleon2mcds.Tests
{
    /// <summary>The rules the jobs rest on: options, logon, filters, overwrite, selections and the file blocks.</summary>
    public class RulesTests
    {
        /// <summary>
        /// Builds a full batch command line with logon and output folder, then appends the test's
        /// own options such as -t, -i or -w.
        /// </summary>
        private static string[] Batch(TestVault aVault, params string[] aArgs) =>
            new[] {"-b", "-u", "tester", "-k", "secret", "-d", TestVault.Url, "-o", aVault.Output}.Concat(aArgs).ToArray();

        [Theory]
        [InlineData("-b -d " + TestVault.Url, "The options -o and -d are mandatory in batch mode")]
        [InlineData("-b -o {out}", "The options -o and -d are mandatory in batch mode")]
        [InlineData("-b -d " + TestVault.Url + " -o {out}/missing", "Output directory not found")]
        public void InvalidBatchOptionsEndWithMinusOne(string aArgs, string aMessage)
        {
            using (var wVault = new TestVault())
            {
                // {out} is replaced with this vault's output folder before splitting on spaces, so
                // the data rows can name that folder.
                var (wCode, wOut) = TestVault.Run(aArgs.Replace("{out}", wVault.Output).Split(' '));

                Assert.Equal(-1, wCode);
                Assert.Contains(aMessage, wOut);
                Assert.Empty(wVault.Files());
            }
        }

        [Theory]
        [InlineData("-u tester -k wrong")]
        [InlineData("")]
        public void WrongOrMissingCredentialsEndWithLoginFailed(string aLogon)
        {
            using (var wVault = new TestVault())
            {
                // With an empty logon there is no -u or -k. Trim removes the trailing space so
                // that Split yields no empty argument.
                var wArgs = ("-b -d " + TestVault.Url + " -t Projects -o " + wVault.Output + " " + aLogon).Trim().Split(' ');

                var (wCode, wOut) = TestVault.Run(wArgs);

                Assert.Equal(-1, wCode);
                Assert.Contains("Login failed", wOut);
                Assert.Empty(wVault.Files());
            }
        }

        [Fact]
        public void InjectionFiltersAreRegexesMatchedAnywhereInTheName()
        {
            using (var wVault = new TestVault())
            {
                // "^Std|mple" matches Std_1 at its start and Sample_1 in the middle. It does not
                // match QC_Std_2, where Std is not at the start, nor Blank or C1.
                var (wCode, _) = TestVault.Run(Batch(wVault, "-t", "Projects", "-i", "^Std|mple"));

                Assert.Equal(0, wCode);
                Assert.Equal(new[] {"Projects/SeqA/SeqA_Std_1.tornero", "Projects/SeqB/SeqB_Sample_1.tornero"}, wVault.Files());
            }
        }

        [Fact]
        public void ExistingFilesAreKeptWithoutOverwriteAndReplacedWithIt()
        {
            using (var wVault = new TestVault())
            {
                // This first run writes only SeqA_Std_1, so the next run meets one existing file
                // and one new one.
                Assert.Equal(0, TestVault.Run(Batch(wVault, "-t", "Projects/SeqA", "-i", "^Std")).Code);
                var wStd = Path.Combine(wVault.Output, "Projects", "SeqA", "SeqA_Std_1.tornero");
                // Replacing the content with a marker shows whether a later run rewrote the file.
                File.WriteAllText(wStd, "kept");

                // One file exists, the other is new: a non-critical error.
                var (wCode, wOut) = TestVault.Run(Batch(wVault, "-t", "Projects/SeqA"));
                Assert.Equal(2, wCode);
                Assert.Contains("already exists and overwriting is not allowed", wOut);
                // The existing file keeps its marker while QC_Std_2 is written beside it, giving
                // two files.
                Assert.Equal("kept", File.ReadAllText(wStd));
                Assert.Equal(2, wVault.Files().Count);

                // Every file exists: nothing was processed.
                Assert.Equal(-1, TestVault.Run(Batch(wVault, "-t", "Projects/SeqA")).Code);

                // With -w the marker file is replaced by a real one that TorneroReader can parse.
                Assert.Equal(0, TestVault.Run(Batch(wVault, "-t", "Projects/SeqA", "-w")).Code);
                Assert.Equal("SeqA", new TorneroReader(wStd).Parent);
            }
        }

        /// <summary>
        /// A path with "?injection" names a single injection, which batch mode does not export, so
        /// the run ends with 1. A path that does not exist fails to load and ends with -1.
        /// </summary>
        [Theory]
        [InlineData("Projects/SeqA?Std_1", 1, "No injections were actually processed")]
        [InlineData("Projects/Nothing", -1, "The loading of 'chrom://localhost/TestVault/Projects/Nothing' failed")]
        public void BatchPathsMustBeFoldersOrSequences(string aPath, int aCode, string aMessage)
        {
            using (var wVault = new TestVault())
            {
                var (wCode, wOut) = TestVault.Run(Batch(wVault, "-t", aPath));

                Assert.Equal(aCode, wCode);
                Assert.Contains(aMessage, wOut);
                Assert.Empty(wVault.Files());
            }
        }

        [Theory]
        [InlineData("/Projects/SeqA?Blank")]
        [InlineData("/Other/EmptySeq")]
        [InlineData("/")]
        [InlineData("/Projects/Nothing")]
        public void ItemsWithoutChannelsOrOfOtherKindsGiveTwoAndNoFile(string aPath)
        {
            using (var wVault = new TestVault())
            {
                // TOptions is built directly, with only the output folder set and empty
                // authentication and filter options, so no command line is parsed.
                var wOptions = new TOptions(false, true, new TOptions.OptFileSystem {Folder = wVault.Output},
                    new TOptions.OptAuthentication(), new TOptions.OptChromeleonFilter());
                var wMetadata = new List<TMetadata>();
                var wProcessed = new List<string>();

                // The paths are a channel-less injection, a sequence holding only such an
                // injection, the vault root, and a missing item. Each returns 2, adds nothing to
                // wProcessed and writes no file.
                Assert.Equal(2, TDataSet.Process(TestVault.Url + aPath, wOptions, ref wMetadata, ref wProcessed));
                Assert.Empty(wProcessed);
                Assert.Empty(wVault.Files());
            }
        }

        [Fact]
        public void FolderWhoseInjectionIsExportedGivesZero()
        {
            using (var wVault = new TestVault())
            {
                var wOptions = new TOptions(false, true, new TOptions.OptFileSystem {Folder = wVault.Output},
                    new TOptions.OptAuthentication(), new TOptions.OptChromeleonFilter());
                // The injection is fetched by URL from the item factory; Sample_1 exists in the
                // vault, and TryGetItem's result is not checked.
                CmSdk.GetItemFactory().TryGetItem(new Uri(TestVault.Url + "/Projects/SeqB?Sample_1"), out IDataItem wInjection);
                var wProcessed = new List<string>();

                // An injection found directly among a folder's children is exported: the call
                // returns 0 and exactly one file appears.
                Assert.Equal(0, TFolder.Process(new TLooseFolder {Items = {wInjection}}, wOptions, wVault.Output, new List<TMetadata>(), ref wProcessed));
                Assert.Single(wVault.Files());
            }
        }

        /// <summary>A folder holding an injection directly, which the stand-in's folders on disk cannot.</summary>
        private class TLooseFolder : IFolder
        {
            /// <summary>
            /// Backs Children; the test fills it through the object initialiser.
            /// </summary>
            internal readonly List<IDataItem> Items = new List<IDataItem>();
            public string Name => "Loose";
            public Uri Url => new Uri(TestVault.Url + "/Loose");
            /// <summary>
            /// Only Name, Url and Children carry values; the other members are null or do nothing.
            /// </summary>
            public IParentItem Parent => null;
            public IDataVault DataVault => null;
            public IOperationInfo Creation => null;
            public IOperationInfo LastUpdate => null;
            public void Reload() { }
            public IEnumerable<IDataItem> Children => Items;
        }

        [Fact]
        public void DataBlockStoresTheLengthOfItsContent()
        {
            var wStream = new MemoryStream();
            var wWriter = new BinaryWriter(wStream);
            wWriter.Write(7);
            // StartStore is called where the block's length belongs, and EndStore after its
            // content.
            var wBlock = new TDataBlock();
            wBlock.StartStore(wWriter);
            wWriter.Write(1.5);
            wWriter.Write(3);
            wBlock.EndStore(wWriter);
            wWriter.Write(9);

            wStream.Position = 0;
            var wReader = new BinaryReader(wStream);
            // The 7 before and the 9 after are left intact. The length written ahead of the
            // content is 12: an 8-byte double plus a 4-byte int.
            Assert.Equal((7, 12, 1.5, 3, 9), (wReader.ReadInt32(), wReader.ReadInt32(), wReader.ReadDouble(), wReader.ReadInt32(), wReader.ReadInt32()));
            // Nothing is written beyond these values: reading them ends exactly at the end of the
            // stream.
            Assert.Equal(wStream.Length, wStream.Position);
        }
    }
}
