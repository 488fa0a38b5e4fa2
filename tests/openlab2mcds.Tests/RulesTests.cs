/*
 * Checks the rules the exports rest on. Option checks, selection errors and logon errors must end
 * with -1 and write nothing, and existing files are kept unless overwriting is allowed.
 * TApiService must unwrap replies and build queries correctly, and the raw channel writers must
 * leave whole records when a channel fails. The API tests feed TApiService hand-made
 * HttpResponseMessage objects or a recording handler, so they need no server. The other tests run
 * Main against the shared server fixture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace openlab2mcds.Tests
{
    /// <summary>
    /// The rules and error paths that the jobs rest on: options, selection errors, logon, the
    /// overwrite rule and TApiService's reply handling and queries.
    /// </summary>
    [Collection("OpenLab server")]
    public class RulesTests
    {
        /// <summary>
        /// Each case is one '|'-separated argument list. A batch run needs both -o and -p, and -o
        /// must name an existing folder.
        /// </summary>
        [Theory]
        [InlineData("-b|-p|Demo", "The options -o and -p are mandatory in batch mode")]
        [InlineData("-b|-p|Demo|-o|/no/such/folder", "Output directory not found")]
        [InlineData("-b|-o|/tmp", "The options -o and -p are mandatory in batch mode")]
        public void InvalidOptionsAreRefused(string aArgs, string aMessage)
        {
            var (code, output) = TServer.Run(aArgs.Split('|'));

            Assert.Equal(-1, code);
            Assert.Contains(aMessage, output);
        }

        [Theory]
        [InlineData("-u|admin|-k|wrong|-p|Demo", "Login failed: Invalid user name or password.")]
        [InlineData("-u|admin|-k|openlab|-p|Nope", "Project 'Nope' not found")]
        [InlineData("-u|admin|-k|openlab|-p|Demo|-f|Nope", "Unable to get Nope directory in Results")]
        [InlineData("-u|admin|-k|openlab|-p|Demo|-f|Sub|-s|SeqB", "Sequence not found.")]
        [InlineData("-u|admin|-k|openlab|-p|Empty", "No folders, sequences or single samples were found.")]
        [InlineData("-u|admin|-k|openlab|-p|Demo|-s|SeqB|-i|Blank", "Injection Blank-1 has no linked processing method: skipping injection.")]
        public void ExportErrorsEndWithMinusOne(string aArgs, string aMessage)
        {
            string folder = TServer.NewFolder();
            // -b and the output folder come first, and each case brings its own logon, so the
            // wrong-password case fails at logon.
            var args = new[] { "-b", "-o", folder }.Concat(aArgs.Split('|')).ToArray();

            var (code, output) = TServer.Run(args);

            Assert.Equal(-1, code);
            Assert.Contains(aMessage, output);
            // Even the cases that fail after a successful logon must leave no exported file
            // behind.
            Assert.Empty(TServer.Files(folder));
        }

        [Fact]
        public void ExistingFilesAreKeptUnlessOverwriteIsSet()
        {
            string folder = TServer.NewFolder();
            var args = TServer.Logon.Concat(new[] { "-b", "-p", "Demo", "-o", folder, "-s", "SeqB" }).ToArray();
            string file = Path.Combine(folder, "Demo", "SeqB", "RawUV-1.tornero");
            Assert.Equal(0, TServer.Run(args).Code);
            // The first run writes the file, which is then replaced with text the program never
            // writes, so a kept file can be told apart from a rewritten one.
            File.WriteAllText(file, "old");

            var (code, output) = TServer.Run(args);

            Assert.Equal(-1, code);
            Assert.Contains($"File '{file}' already exists and overwriting is not allowed.", output);
            Assert.Equal("old", File.ReadAllText(file));

            // With -w appended, the same run succeeds and the file reads again as a full export.
            Assert.Equal(0, TServer.Run(args.Concat(new[] { "-w" }).ToArray()).Code);
            Assert.Equal("RawUV-1", new TTorneroFile(file).InjectionName);
        }

        /// <summary>
        /// The cases are: a wrapped object, a null payload next to an error object, a JSON error
        /// with Message, a JSON error with Error, and a plain-text 500 whose message is the status
        /// name followed by a fixed text.
        /// </summary>
        [Theory]
        [InlineData(HttpStatusCode.OK, "application/json", "{\"Payload\":{\"Name\":\"LC-1\"}}", "LC-1", null)]
        [InlineData(HttpStatusCode.OK, "application/json", "{\"Payload\":null,\"Error\":{\"Details\":\"none\"}}", null, null)]
        [InlineData(HttpStatusCode.BadRequest, "application/json", "{\"Code\":\"400\",\"Message\":\"Bad location\"}", null, "Bad location")]
        [InlineData(HttpStatusCode.NotFound, "application/json", "{\"Error\":\"No such sample\",\"ErrorCode\":\"404\"}", null, "No such sample")]
        [InlineData(HttpStatusCode.InternalServerError, "text/plain", "down", null, "InternalServerError Unknown error occurred.")]
        public void ApiRepliesAreUnwrappedOrRaised(HttpStatusCode aStatus, string aType, string aBody, string aName, string aError)
        {
            var reply = new HttpResponseMessage(aStatus) { Content = new StringContent(aBody, Encoding.UTF8, aType) };
            // The HttpClient sends nothing here, because the replies are handed straight to the
            // handlers.
            var service = new TApiService(new HttpClient());

            if (aError != null)
            {
                // Error cases are checked with the single-object handler only, and then the test
                // returns.
                Assert.Equal(aError, Assert.Throws<HttpRequestException>(() => service.HandleResponseSingle<OLInstrument>(reply).GetAwaiter().GetResult()).Message);
                return;
            }
            Assert.Equal(aName, service.HandleResponseSingle<OLInstrument>(reply).GetAwaiter().GetResult()?.Name);
            // The payload object is wrapped in an array for the list handler. In the null-payload
            // case Replace finds nothing, so the list result must be empty.
            reply.Content = new StringContent(aBody.Replace("{\"Name\":\"LC-1\"}", "[{\"Name\":\"LC-1\"}]"), Encoding.UTF8, aType);
            Assert.Equal(aName == null ? new string[0] : new[] { aName }, service.HandleResponseList<OLInstrument>(reply).GetAwaiter().GetResult().Select(i => i.Name));
        }

        [Fact]
        public void ApiQueriesCarryFolderPathsAndTimesAsGiven()
        {
            var handler = new TRecordingHandler();
            var service = new TApiService(new HttpClient(handler) { BaseAddress = new Uri("https://localhost:52088") });
            var culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes decimals with a comma, so times formatted with the current culture
            // would come out as 0,5 rather than 0.5.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                service.GetResultsFolderContentsAsync("R&D #1+2").GetAwaiter().GetResult();
                service.GetProcessingMethodDirectoryContentsAsync("R&D #1+2").GetAwaiter().GetResult();
                service.GetSpectrumDataAsync("I1", "M1", "SeqA.rslt", 0.5, "Minutes").GetAwaiter().GetResult();
                service.ExtractSpectrumAsync("I1", "C9", "SeqA.rslt", 0.25, 0.75).GetAwaiter().GetResult();
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            // Splits the raw query at '&' and '=' before decoding, so the path only comes back
            // whole if '&', '#', '+' and the space were escaped. UrlDecode also turns an unescaped
            // '+' into a space. Single throws if the key is missing or repeated.
            string Query(int aRequest, string aKey) => handler.Uris[aRequest].Query.TrimStart('?').Split('&')
                .Select(p => p.Split('=')).Where(p => p[0] == aKey).Select(p => WebUtility.UrlDecode(p[1])).Single();
            // The request indexes follow the order of the four calls above.
            Assert.Equal(("R&D #1+2", "R&D #1+2"), (Query(0, "path"), Query(1, "path")));
            Assert.Equal(("0.5", "0.25", "0.75"), (Query(2, "time"), Query(3, "minTime"), Query(3, "maxTime")));
        }

        [Fact]
        public void RawChannelFailuresLeaveWholeRecordsForEveryChannel()
        {
            string file = Path.Combine(TServer.NewFolder(), "Raw-1");
            string Signal(string aId, string aSpectra) => $"{{\"TraceId\":\"{aId}\",\"ChannelName\":\"{aId}\",\"DetectorType\":\"UVVis\",\"XUnit\":\"nm\",\"YUnit\":\"mAU\",\"Spectra\":[{aSpectra}]}}";
            string spectrum = "{\"Time\":0.5,\"XMin\":200,\"XStep\":20,\"Y\":[1.0,2.0]}", broken = "{\"Time\":1.0,\"X\":[200],\"Y\":[1.0,2.0]}";
            byte[] ExportUV(string aSignals, ref int aIndex, bool aSucceeds)
            {
                // Writes the signals file, passes the running channel number by ref, and returns
                // every byte the writer produced.
                File.WriteAllText(file, $"{{\"Signals\":[{aSignals}]}}");
                var stream = new MemoryStream();
                Assert.Equal(aSucceeds, Tornero.T2DChannelUVRaw.Process(ref aIndex, 9, file, new BinaryWriter(stream)));
                return stream.ToArray();
            }
            // Each expected error record is the channel number, the length 5, the bytes of ERROR,
            // and a fixed 13-byte tail.
            byte[] Errors(params int[] aIds)
            {
                var stream = new MemoryStream();
                var writer = new BinaryWriter(stream);
                foreach (int id in aIds)
                {
                    writer.Write(id);
                    writer.Write(5);
                    writer.Write(Encoding.UTF8.GetBytes("ERROR"));
                    writer.Write(new byte[] { 0, 0, 0, 0, 4, 0, 0, 0, 0, 0, 0, 0, 0 });
                }
                return stream.ToArray();
            }

            // B fails at its second spectrum: it and C become error records after the whole A.
            int whole = 3, failed = 3;
            // With channel A alone, the number goes from 3 to 4. With A, B and C it goes from 3 to
            // 6, so A is numbered 4, B is 5 and C is 6.
            byte[] a = ExportUV(Signal("A", spectrum), ref whole, true);
            // Nothing of B's first, readable spectrum is kept. The output is A exactly as in the
            // first run, followed by error records 5 and 6.
            Assert.Equal(a.Concat(Errors(5, 6)), ExportUV(Signal("A", spectrum) + "," + Signal("B", spectrum + "," + broken) + "," + Signal("C", spectrum), ref failed, false));
            Assert.Equal((4, 6), (whole, failed));

            // An MS raw file that cannot be opened: one error record per channel still counted.
            var ms = new MemoryStream();
            // Given 2 and 4 and a file that does not exist, the writer returns false and writes
            // error records 3 and 4.
            Assert.False(Tornero.T2DChannelMSRaw.Process(2, 4, file + ".missing", new BinaryWriter(ms)));
            Assert.Equal(Errors(3, 4), ms.ToArray());
        }

        /// <summary>
        /// Keeps the URI of every request and answers each with an empty JSON object.
        /// </summary>
        private class TRecordingHandler : HttpMessageHandler
        {
            /// <summary>
            /// URIs are kept in the order the requests were sent, which is the order the Query
            /// helper indexes.
            /// </summary>
            internal readonly List<Uri> Uris = new List<Uri>();

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage aRequest, CancellationToken aToken)
            {
                Uris.Add(aRequest.RequestUri);
                // Every request gets status 200 with "{}", so no call waits on a network.
                return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("{}", Encoding.UTF8, "application/json") });
            }
        }
    }
}
