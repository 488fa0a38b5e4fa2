/*
 * Exports selected injections, either from one named sequence result or from all single-sample
 * results, with one binary .tornero file per injection. Process first picks the samples:
 * GetSequence with GetSamplesFromSequence, or GetSamplesFromSingleSamples when the name is empty.
 * Both pickers fill a shared list of matching injection names, by explicit names or by regex
 * through MatchedInjection. Process then fetches each picked sample's injections again and keeps
 * those in that list that have a processing method. For each kept injection it writes the header,
 * file metadata, a sequence block with the sequence metadata, and the injection with its sample
 * metadata. Every API call blocks on its task.
 */
using Agilent.OpenLab.Framework.DataAccess.CoreTypes;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace openlab2mcds.Tornero
{
    //  This class represents Sequence element of Sequence or Single Sample
    internal class TSequence
    {
        /// <summary>
        /// Writes one .tornero file per selected injection. Returns 0 when every selected injection
        /// was written or skipped for lacking a processing method, and 2 when the call is rejected,
        /// nothing matched, or an existing file was kept. Paths written are appended to
        /// aProcessedList.
        /// </summary>
        internal static int Process(List<OLResultMetadata> aLoadableResults, string aSequenceName, int aId, TOptions aOptions, string aDirectoryName, List<TMetadata> aTorneroMetadata, ref List<string> aProcessedList)
        {
            // status stays 0 unless an output file already exists while overwriting is off; 2 is
            // then returned, though later injections are still written.
            var status = 0;
            var timer = new TTiming("Sequence Startup");
            // Only an id of 1 is accepted, so any other sequence is logged and refused with 2
            // before anything is read or created.
            if (aId != 1)
            {
                TLogger.Warn($"Only one sequence is allowed. The sequence {aSequenceName} is ignored");
                return 2;
            }

            var samples = new List<TSequence.TSamplePkg>();
            var metadataList = new List<TMetadata>();
            var injectionsFound = new List<string>();

            // An empty name selects single-sample mode: the name "Single Sample" goes into each
            // file and files go straight into aDirectoryName, with no subfolder.
            var isSingleSample = aSequenceName.Length == 0;
            string sampleOrSequenceName;
            string directoryName;
            if (!string.IsNullOrEmpty(aSequenceName) && !isSingleSample)
            {
                sampleOrSequenceName = aSequenceName;
                // Files of a named sequence go into a subfolder named after it, created when
                // absent; a creation failure is rethrown as ApplicationException carrying only the
                // original message.
                var sequenceDirectoryName = System.IO.Path.Combine(aDirectoryName, aSequenceName);
                if (!System.IO.Directory.Exists(sequenceDirectoryName))
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(sequenceDirectoryName);
                    }
                    catch (Exception exception)
                    {
                        throw new ApplicationException(exception.Message);
                    }
                }

                directoryName = sequenceDirectoryName;
                // GetSequence throws when no ".rslt" result matches the name, so Process stops
                // with an exception here rather than returning 2.
                var sequence = GetSequence(aLoadableResults, aSequenceName);
                samples = GetSamplesFromSequence(sequence, aOptions.InjectionList, aOptions.InjectionRegexList, ref injectionsFound);
                // Sequence metadata is gathered once, and the same list is written into every
                // injection file of this call.
                GetSequenceMetadata(ref metadataList, sequence.Data);
            }
            else
            {
                sampleOrSequenceName = "Single Sample";
                directoryName = aDirectoryName;
                samples = GetSamplesFromSingleSamples(aLoadableResults, aOptions.InjectionList, aOptions.InjectionRegexList, ref injectionsFound);
            }

            TLogger.Info($"Processing sequence '{sampleOrSequenceName}'...");

            // An empty injectionsFound means no injection matched; the warning text depends on
            // whether names were requested explicitly or filtered by regex.
            if (injectionsFound.Count == 0)
            {
                if (aOptions.InjectionList.Count == 0)
                    TLogger.Warn($"No supported injections have been found in the sequence '{sampleOrSequenceName}'.");
                else
                    TLogger.Warn($"Selected injections have not been found in the sequence '{sampleOrSequenceName}'.");

                return 2;
            }

            // Requested names that were not found are only warned about; the found ones are still
            // exported.
            foreach (var requestedInjection in aOptions.InjectionList)
            {
                if (!injectionsFound.Contains(requestedInjection))
                {
                    TLogger.Warn($"Injection {requestedInjection} has not been found in the sequence '{sampleOrSequenceName}'.");
                }
            }

            //  report timing of the sequence startup
            timer.StopAndLog();

            //  start timer
            var seqTimer = new TTiming("Sequence Core");

            //  write all injections in given sequence
            var processedInjections = 0;
            // The total counts every matching name, duplicates included, so a name present in two
            // samples counts twice, once for each file it yields.
            var totalInjections = injectionsFound.Count;
            var usedFilePaths = new HashSet<string>();
            // Each picked sample's injections are fetched again, since the pickers keep only the
            // sample and the matching names.
            foreach (var sampleData in samples)
            {   //  get sample metadatat
                var sampleMetadataList = GetSampleMetadata(sampleData);

                //  get injections
                var injectionTiming = new TTiming("Get Injections", true);
                var apiService = TOpenlabInstance.GetDAApiService();
                var injections = apiService.GetSampleInjectionsAsync(sampleData.Data.Id, sampleData.Location).GetAwaiter().GetResult();
                injectionTiming.StopAndLog();

                foreach (var injection in injections)
                {
                    //  skip not found injections in  sequence
                    if (!injectionsFound.Contains(injection.Name))
                        continue;

                    // The counter rises before the processing-method check, so a skipped injection
                    // still uses up a number in the "n of total" message.
                    ++processedInjections;
                    TLogger.Info($"Processing injection '{injection.Name}' ({processedInjections} of {totalInjections})");

                    // skip injections without linked processing method
                    if (!HasLinkedProcessingMethod(injection, sampleData.Location))
                        continue;

                    //  empty line before debugging data and in interactive mode
                    TLogger.Interactive("\n");

                    //  get an output file path
                    var outputFileName = TFileSystem.GetValidFilename(Path.GetFileNameWithoutExtension(injection.Name) + ".tornero");
                    // The injection name's own extension, if any, is dropped before ".tornero" is
                    // added, and GetValidFilename receives the combined name.
                    var outputFilePath = System.IO.Path.Combine(directoryName, outputFileName);
                    // Injections of other samples that share the name get a numbered file, so none
                    // overwrites or blocks another: Name.tornero, Name_2.tornero, ...
                    for (int copy = 2; !usedFilePaths.Add(outputFilePath); copy++)
                        outputFilePath = System.IO.Path.Combine(directoryName, TFileSystem.GetValidFilename($"{Path.GetFileNameWithoutExtension(injection.Name)}_{copy}.tornero"));

                    TLogger.Info($"Exporting injection data to '{outputFilePath}' ...");

                    // The path was already added to usedFilePaths, even when the existing file is
                    // kept here. A later injection with the same name therefore moves on to the
                    // next numbered suffix. Overwrite is read from TOptions itself, not from
                    // aOptions.
                    if (File.Exists(outputFilePath) && TOptions.Overwrite == false)
                    {
                        TLogger.Warn($"File '{outputFilePath}' already exists and overwriting is not allowed.");
                        status = 2;
                    }
                    else
                    {
                        // FileMode.Create truncates an existing file when overwriting is allowed.
                        // The using block closes the stream before the path is recorded.
                        var writeTimer = new TTiming("Writing TORNERO");
                        //  store sequence
                        using (var writer = new BinaryWriter(File.Open(outputFilePath, FileMode.Create)))
                        {
                            // Each file opens with the header, then an empty data block, then the
                            // caller's file-level metadata.
                            TBase.WriteHeader(writer);

                            //  DataBlock StartStore
                            var dataBlock = new TDataBlock();
                            // StartStore followed at once by EndStore leaves this block with no
                            // content; the metadata is written after the block, not inside it.
                            dataBlock.StartStore(writer);

                            //  Metadata
                            dataBlock.EndStore(writer);
                            // aTorneroMetadata is the same list for every file written by this
                            // call.
                            TBase.WriteMetadata(ref aTorneroMetadata, writer);


                            //  Sequence starts
                            writer.Write(1);

                            // The id written is always 1, since any other id was rejected at
                            // entry.
                            TLogger.Debug($"... sequence ({aId}): {sampleOrSequenceName}");
                            writer.Write(aId);
                            TBase.WriteString(sampleOrSequenceName, writer);

                            //  DataBlock StartStore
                            var sequenceDataBlock = new TDataBlock();
                            sequenceDataBlock.StartStore(writer);

                            //  Metadata
                            sequenceDataBlock.EndStore(writer);
                            // In single-sample mode this list is empty, because
                            // GetSequenceMetadata runs only for a named sequence.
                            WriteMetadata(metadataList, writer);


                            //  Injections start
                            writer.Write(1);

                            var injectionTimer = new TTiming("Injection process");
                            // Each file holds a single injection, so its id inside the file is 1
                            // whatever its place in the sample. The metadata built for its own
                            // sample goes with it.
                            TInjection.Process(injection, /*injectionId*/ 1, sampleData.Location, sampleMetadataList, writer);
                            injectionTimer.StopAndLog();

                            //  DataBlock EndStore
                            var sequenceEndDataBlock = new TDataBlock();
                            // Two more empty data blocks close the sequence and then the file,
                            // matching the two empty blocks that precede the file metadata and the
                            // sequence metadata.
                            sequenceEndDataBlock.StartStore(writer);

                            //  Metadata
                            sequenceEndDataBlock.EndStore(writer);

                            //  DataBlock EndStore
                            var fileEndDataBlock = new TDataBlock();
                            fileEndDataBlock.StartStore(writer);

                            //  Metadata
                            fileEndDataBlock.EndStore(writer);
                        }

                        //  Add to the processed list
                        aProcessedList.Add(outputFilePath);
                        // The path was added only after the using block closed the file; an
                        // exception while writing leaves Process before this point.
                        TLogger.Info($"Injection was successfully saved to '{outputFilePath}'.");

                        //  empty line before debugging data and in interactive mode
                        TLogger.Interactive("\n");

                        writeTimer.StopAndLog();
                    }
                }
            }

            TLogger.Info($"Sequence '{sampleOrSequenceName}' processed");

            //  empty line before debugging data and in interactive mode
            TLogger.Interactive("\n");

            //  report time of the sequence
            seqTimer.StopAndLog();

            // The folder is appended after the file paths whenever the list is non-empty,
            // including entries the caller put there before this call. In single-sample mode the
            // folder is aDirectoryName itself.
            if (aProcessedList.Count > 0)
            {  // Add also foldername, if it has non null sequences
                aProcessedList.Add(directoryName);
            }
            return status;
        }

        /// <summary>
        /// Pairs a loaded sequence result with the location string that later API calls on it need.
        /// </summary>
        private class TSequencePkg
        {
            internal OLResult Data
            {
                get; set;
            }

            internal string Location
            {
                get; set;
            }
            internal TSequencePkg(OLResult aResult, string aLocation)
            {
                Data = aResult;
                Location = aLocation;
            }
        }
        private static TSequencePkg GetSequence(List<OLResultMetadata> aLoadableResults, string aSequenceName)
        {
            var timer = new TTiming("Get Sequence", true);
            // Only names ending in ".rslt" qualify. The name without its last dot and extension
            // must equal aSequenceName exactly, case included, so "Run A.rslt" matches "Run A". A
            // null list yields null through ?. and leads to the same exception.
            var result = aLoadableResults?.Where(x => x.Name.EndsWith(".rslt")).FirstOrDefault(x => x.Name.Remove(x.Name.LastIndexOf('.')).Equals(aSequenceName));
            if (result == null)
                throw new ApplicationException("Sequence not found.");
            var apiService = TOpenlabInstance.GetDAApiService();
            // GetAwaiter().GetResult() blocks until the call ends and rethrows its exception
            // directly, not wrapped in AggregateException.
            var data = apiService.GetResultAsync(result.Location).GetAwaiter().GetResult();
            timer.StopAndLog();
            if (data == null)
                throw new ApplicationException("Sequence not found.");
            
            return new TSequencePkg(data, result.Location);
        }

        /// <summary>
        /// Ties a sample to the location of the result holding it; that location is passed again
        /// when asking for its injections, instrument and custom fields.
        /// </summary>
        private class TSamplePkg
        {
            internal OLSample Data
            {   get; set;
            }
            internal string Location
            {
                get; set;
            }
            internal TSamplePkg(OLSample aSample, string aLocation)
            {
                Data = aSample;
                Location = aLocation;
            }
        }
        /// <summary>
        /// Keeps each sample of the sequence that has at least one selected injection, once, and
        /// appends the name of every selected injection to aInjectionsFound. There is no try here,
        /// so one failing API call aborts the whole lookup, unlike the single-sample path.
        /// </summary>
        private static List<TSamplePkg> GetSamplesFromSequence(TSequencePkg aSequencePkg, List<string> aInjectionList, List<string> aInjectionRegexList, ref List<string> aInjectionsFound)
        {
            var timingSqc = new TTiming("Get Samples from Sequence");
            //  filtered injection list
            var timer = new TTiming("Get Samples", true);
            var apiService = TOpenlabInstance.GetDAApiService();
            var samples = apiService.GetSamplesAsync(aSequencePkg.Location).GetAwaiter().GetResult();
            timer.StopAndLog();

            // A non-empty explicit list wins, and the regexes are then ignored. Only when the list
            // is empty are names tested against aInjectionRegexList, and an empty regex list then
            // accepts every injection.
            var useFindAll = aInjectionList.Count == 0;
            var result = new List<TSamplePkg>();
            foreach (var sample in samples)
            {
                //  get full injection list to enable correct sequential injection numbering
                var injectionsTimer = new TTiming("Get Injections from Sample", true);
                var injections = apiService.GetSampleInjectionsAsync(sample.Id, aSequencePkg.Location).GetAwaiter().GetResult();
                injectionsTimer.StopAndLog();

                // bFirstFound lets a sample enter the result once, however many of its injections
                // match, while each matching name is still recorded.
                var bFirstFound = false;
                foreach (var injection in injections)
                {
                    if ((!useFindAll && aInjectionList.Contains(injection.Name)) || (useFindAll && MatchedInjection(aInjectionRegexList, injection.Name)))
                    {
                        if (!bFirstFound)
                        {
                            result.Add(new TSamplePkg(sample, aSequencePkg.Location));
                            bFirstFound = true;
                        }
                        aInjectionsFound.Add(injection.Name);
                    }
                }
            }
            timingSqc.StopAndLog();
            return result;
        }


        /// <summary>
        /// Does the same selection as GetSamplesFromSequence, but over every ".sirslt" result in
        /// the list, each asked for its own samples.
        /// </summary>
        private static List<TSamplePkg> GetSamplesFromSingleSamples(List<OLResultMetadata> aLoadableResults, List<string> aInjectionList, List<string> aInjectionRegexList, ref List<string> aInjectionsFound)
        {
            var timingSqc = new TTiming("Get samples from single samples");
            //  get list of valid samples
            var useFindAll = aInjectionList.Count == 0;
            var result = new List<TSamplePkg>();

            var singleSampleCollection = aLoadableResults?.Where(x => x.Name.EndsWith(".sirslt")).ToList();
            var apiService = TOpenlabInstance.GetDAApiService();
            foreach (var singleSample in singleSampleCollection) //  single sample
            {   //  build info about all samples that should be processed
                // Failures are caught per result and per sample, logged with its name and skipped,
                // so one unreadable result does not stop the rest. Samples and names already added
                // stay in place.
                try
                {
                    var timer = new TTiming("Get samples from result", true);
                    var samples = apiService.GetSamplesAsync(singleSample.Location).GetAwaiter().GetResult();
                    timer.StopAndLog();
                    foreach (var sampleData in samples)  //  sample
                    {
                        try
                        {
                            //  get the injection list to enable correct sequential injection numbering
                            var injectionsTimer = new TTiming("Get Injections from Sample", true);
                            var injections = apiService.GetSampleInjectionsAsync(sampleData.Id, singleSample.Location).GetAwaiter().GetResult();
                            injectionsTimer.StopAndLog();
                            var bFirstFound = false;
                            foreach (var injection in injections)
                            {   //  should the injection be processed?
                                if ((!useFindAll && aInjectionList.Contains(injection.Name)) || (useFindAll && MatchedInjection(aInjectionRegexList, injection.Name)))
                                {
                                    if (!bFirstFound)
                                    {
                                        result.Add(new TSamplePkg(sampleData, singleSample.Location));
                                        bFirstFound = true;
                                    }
                                    aInjectionsFound.Add(injection.Name);
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            TLogger.Error(sampleData.Name + ": " + exception.Message);
                        }
                    }
                }
                catch (Exception exception)
                {
                    TLogger.Error(singleSample.Name + ": " + exception.Message);
                }
            }

            timingSqc.StopAndLog();
            return result;
        }

        //  Name matches any regular expression pair in list
        private static bool MatchedInjection(List<string> aRegExList, string aInjectionName)
        {
            // An empty pattern list accepts every name.
            if (aRegExList.Count == 0) return true;     //  no regex filter

            foreach (var regExPair in aRegExList)
            {
                // Each pattern is built and compiled anew on every call, and a match anywhere in
                // the name counts because nothing anchors it: "Blank" accepts both "Blank_01" and
                // "PreBlank". An invalid pattern throws ArgumentException.
                var regex = new Regex(regExPair, RegexOptions.Compiled);
                var match = regex.Matches(aInjectionName, 0);
                if (match.Count > 0)    //  at least one match
                    return true;
            }
            return false;
        }

        //  only one method can be attached to injection
        private static bool HasLinkedProcessingMethod(OLInjection aInjection, string aPath)
        {
            // The result is true only when the API returns a method. A null result and an
            // exception both give false, each logged as an error, so the caller skips the
            // injection. The timer is stopped after the try/catch, so it is logged in every case.
            var timer = new TTiming("Check linked processing method", true);
            bool hasLinked = false;
            var apiService = TOpenlabInstance.GetDAApiService();
            try
            {
                var processingMethod = apiService.GetProcessingMethodAsync(aInjection.Id, aPath).GetAwaiter().GetResult();
                if (processingMethod != null)
                {
                    TLogger.Info($"Injection {aInjection.Name} has linked processing method: {processingMethod.Name}");
                    hasLinked = true;
                }
                else
                {
                    TLogger.Error($"Injection {aInjection.Name} has no linked processing method: skipping injection.");
                }
            }
            catch (Exception exception)
            {
                TLogger.Error($"{aInjection.Name}: {exception.Message}");
            }
            timer.StopAndLog();
            return hasLinked;
        }

        /// <summary>
        /// Builds the per-sample key/value list written with each of its injections. Fixed keys
        /// come first, and the amount pair only when an amount exists. Instrument and location
        /// follow, then every custom field under its own name.
        /// </summary>
        private static List<TMetadata> GetSampleMetadata(TSamplePkg aSample)
        {
            var result = new List<TMetadata>();
            var timing = new TTiming("Get Sample Metadata", true);

            TBase.AddMetadata(ref result, "Sample.Name", aSample.Data.Name);
            TBase.AddMetadata(ref result, "Sample.Description", aSample.Data.Description);
            TBase.AddMetadata(ref result, "Sample.Type", aSample.Data.SampleType);
            TBase.AddMetadata(ref result, "Sample.OrderNumber", aSample.Data.OrderNumber);
            TBase.AddMetadata(ref result, "Sample.NumberOfInjections", aSample.Data.NumberOfInjections);
            if (aSample.Data.Amount != null)
            {
                TBase.AddMetadata(ref result, "Sample.Amount Value", aSample.Data.Amount.Value);
                TBase.AddMetadata(ref result, "Sample.Amount Unit", aSample.Data.Amount.Unit);
            }
            var apiService = TOpenlabInstance.GetDAApiService();
            var instrument = apiService.GetInstrumentAsync(aSample.Data.Id, aSample.Location).GetAwaiter().GetResult();
            // When no instrument is returned, the null-conditional chain passes null for both name
            // and type instead of throwing.
            TBase.AddMetadata(ref result, "Sample.Instrument.Name", instrument?.Name);
            TBase.AddMetadata(ref result, "Sample.Instrument.Type", instrument?.InstrumentType.ToString());
            TBase.AddMetadata(ref result, "Sample.Location", aSample.Data.Location?.FullLocation);
            var customFields = apiService.GetSampleCustomFieldsAsync(aSample.Data.Id, aSample.Location).GetAwaiter().GetResult();
            // Custom field names become keys as they stand, without the "Sample." prefix that the
            // fixed keys carry.
            foreach (var customField in customFields)
            {
                TBase.AddMetadata(ref result, customField.Name, customField.Value);
            }

            timing.StopAndLog();
            return result;
        }

        /// <summary>
        /// Appends the description plus the user and modification date of the acquisition and
        /// last-modification records to the caller's list. A missing record gives null values
        /// instead of an exception.
        /// </summary>
        private static void GetSequenceMetadata(ref List<TMetadata> aMetadataList, OLResult aSequence)
        {
            var timing = new TTiming("Get Sample Metadata", true);
            TBase.AddMetadata(ref aMetadataList, "Acquisition.Timestamp", aSequence.Acquired?.ModificationDate);
            TBase.AddMetadata(ref aMetadataList, "Acquisition.Username", aSequence.Acquired?.User);
            TBase.AddMetadata(ref aMetadataList, "Description", aSequence.Description);
            TBase.AddMetadata(ref aMetadataList, "LastModification.Timestamp", aSequence.LastModified?.ModificationDate);
            TBase.AddMetadata(ref aMetadataList, "LastModification.Username", aSequence.LastModified?.User);
            timing.StopAndLog();
        }
        /// <summary>
        /// The ref passes this method's copy of the reference, so if TBase.WriteMetadata reassigns
        /// it, the caller's variable still points to its original list.
        /// </summary>
        private static void WriteMetadata(List<TMetadata> metadataList, BinaryWriter aWriter)
        {
            TBase.WriteMetadata(ref metadataList, aWriter);
        }
    }
}
