/*
 * Exports one injection as a record: index, name, an empty size-prefixed block, and metadata
 * merged from the sample and acquisition method. The channel count follows, then every channel.
 * GetChannelCount fetches the chromatogram, trace and spectra lists through ref parameters and
 * decides whether raw UV data exists. Process then writes channels in a fixed order:
 * chromatograms, instrument traces, UV, then MS, numbering them from 1 with a shared counter. The
 * chromatogram step fills a map that the MS step reads, and a final empty block closes the record.
 */
using Agilent.OpenLab.Framework.DataAccess.CoreTypes;
using System;
using System.Collections.Generic;
using System.IO;

namespace openlab2mcds.Tornero
{
    internal class TInjection
    {
        /// <summary>
        /// The channel count written before the channels comes from GetChannelCount, which applies
        /// the same filters used below, such as the 'Dad' detector check.
        /// </summary>
        internal static void Process(OLInjection aInjection, int aIdx, string aLocation, List<TMetadata> aSampleMetadata, BinaryWriter aWriter)
        {
            string dataObjName = aInjection.Name;
            aWriter.Write(aIdx);
            TBase.WriteString(dataObjName, aWriter);
            TLogger.Debug($"Injection {aIdx} ({dataObjName})");
            TDataBlock lDataBlock = new TDataBlock();
            lDataBlock.StartStore(aWriter);
            lDataBlock.EndStore(aWriter);
            WriteMetadata(aInjection, aLocation, aSampleMetadata, aWriter);
            string injectionPath = Path.Combine(aLocation, aInjection.Name);

            bool hasMSraw = false;
            bool hasUVraw = false;

            List<OLChromatogram> chromList = null;
            List<OLInstrumentTrace> instrTraceList = null;
            List<OLSpectraMatrix> spectraList = null;

            Dictionary<OLChromatogram, TChromatogram.TChromatogramData> chromMap = new Dictionary<OLChromatogram, TChromatogram.TChromatogramData>();

            int channelCount = GetChannelCount(aInjection, injectionPath, aLocation, ref chromList, ref instrTraceList, ref spectraList, ref hasMSraw, ref hasUVraw);
            aWriter.Write(channelCount);
            // With no channels the record ends right after the zero count, without the closing
            // empty block.
            if (channelCount == 0)
            {
                TLogger.Warn("Detected an injection with no channels");
                return;
            }

            TDataBlock dataBlock;
            int chnStartIndex = 0;

            TTiming exportTiming = new TTiming("Get Chromatograms", true);
            exportTiming.StopAndLog();

            if (chromList != null)
            {
                foreach (var chromatogram in chromList)
                {
                    // Pre-increment numbers channels from 1, and the counter carries on across all
                    // channel kinds.
                    TLogger.Info($"Channel {++chnStartIndex} (chromatogram) of {channelCount}");

                    TTiming innerTiming = new TTiming("Chromatogram process");
                    TChromatogram.Process(chromatogram, chnStartIndex, aWriter, aInjection.Id, aLocation, ref chromMap);
                    innerTiming.StopAndLog();
                }
            }

            if (instrTraceList != null)
            {
                foreach (var instrumentTrace in instrTraceList)
                {
                    TLogger.Info($"Channel {++chnStartIndex} (instrument trace) of {channelCount}");

                    TTiming innerTiming = new TTiming("Instrument trace process");
                    TTrace.Process(instrumentTrace, chnStartIndex, aWriter, aInjection.Id, aLocation);
                    innerTiming.StopAndLog();
                }
            }

            if (hasUVraw)
            {
                // chnStartIndex goes by reference here so the raw UV writer can advance it for the
                // channels it writes; the MS writers below get it by value.
                T2DChannelUVRaw.Process(ref chnStartIndex, channelCount, injectionPath, aWriter);
            }
            else
            {
                TTiming innerTiming = new TTiming("UV spectra process");

                if (spectraList != null)
                {
                    foreach (var spectraMatrix in spectraList)
                    {
                        // Only matrices whose detector type is exactly 'Dad' are written, matching
                        // how GetChannelCount counts them.
                        if (spectraMatrix.Detector?.DetectorTypeDto == "Dad")
                        {
                            TLogger.Info($"Channel {++chnStartIndex} (Dad) of {channelCount}");
                            T2DChannelUV.Process(chnStartIndex, spectraMatrix, aWriter, aInjection.Id, aLocation);
                        }
                    }
                }
                innerTiming.StopAndLog();
            }

            if (hasMSraw)
            {
                T2DChannelMSRaw.Process(chnStartIndex, channelCount, injectionPath, aWriter);
            }
            else
            {
                TTiming innerTiming = new TTiming("MS spectra process");
                // Needs chromMap filled by the chromatogram loop, so it must run after it.
                T2DChannelMS.Process(chnStartIndex, channelCount, chromMap, aWriter, aInjection.Id, aLocation);
                innerTiming.StopAndLog();
            }

            // Closing empty block of the injection record, written only when there was at least
            // one channel.
            dataBlock = new TDataBlock();
            dataBlock.StartStore(aWriter);
            dataBlock.EndStore(aWriter);
        }

        /// <summary>
        /// Returns the number of channels Process will write and fills the lists and flags by
        /// reference. A failed chromatogram or trace fetch is logged at debug level, counts as zero
        /// and leaves that list as it was. The spectra fetch has no such catch, so its exceptions
        /// reach the caller.
        /// </summary>
        internal static int GetChannelCount(OLInjection aInjection, string aInjectionPath, string aLocation, ref List<OLChromatogram> aChroms, ref List<OLInstrumentTrace> aTraces, ref List<OLSpectraMatrix> aMatrices, ref bool hasMSraw, ref bool hasUVraw)
        {
            var apiService = TOpenlabInstance.GetDAApiService();

            int numberOfChromatograms = 0;
            int numberOfInstrumentTraces = 0;
            int msnumber = 0;
            try
            {
                aChroms = apiService.GetChromatogramsAsync(aInjection.Id, aLocation).GetAwaiter().GetResult();
                if (aChroms != null)
                {
                    numberOfChromatograms = aChroms.Count;
                    for (int i = 0; i < numberOfChromatograms; i++)
                    {
                        // Each chromatogram whose detector type is 'ms', in any letter case, adds
                        // one to an MS count on top of its count as a chromatogram.
                        if (aChroms[i].Detector?.DetectorTypeDto.ToLower() == "ms")
                        {
                            msnumber++;
                        }
                    }
                }
                Console.WriteLine($"Found {numberOfChromatograms} Chromatograms");
            }
            catch (Exception e)
            {
                TLogger.Debug("No Chromatograms found");
                TLogger.Debug(e.Message);
            }

            try
            {
                aTraces = apiService.GetInstrumentTracesAsync(aInjection.Id, aLocation).GetAwaiter().GetResult();
                if (aTraces != null)
                {
                    numberOfInstrumentTraces = aTraces.Count;
                }
                Console.WriteLine($"Found {numberOfInstrumentTraces} Instrument Traces");
            }
            catch (Exception e)
            {
                TLogger.Debug("No Instrument Traces found");
                TLogger.Debug(e.Message);
            }
            int result = numberOfChromatograms + numberOfInstrumentTraces;

            // Raw UV channels found under the injection path replace the spectra-matrix route, so
            // the matrices are fetched only when there are none.
            int numberOfUVraw = T2DChannelUVRaw.GetUVChannelsCount(aInjectionPath);
            if (numberOfUVraw > 0)
            {
                result += numberOfUVraw;
                hasUVraw = true;
            }
            else
            {
                hasUVraw = false;
                aMatrices = apiService.GetSpectraMatricesAsync(aInjection.Id, aLocation).GetAwaiter().GetResult();
                if (aMatrices != null)
                {
                    foreach (OLSpectraMatrix spectra in aMatrices)
                    {
                        if (spectra.Detector?.DetectorTypeDto == "Dad")
                        {
                            result++;
                        }
                    }
                }
            }
            Console.WriteLine($"Found {numberOfUVraw} Raw UV Channels");

            // The raw MS count starts at zero here, so hasMSraw comes back false and the MS total
            // equals the MS chromatogram count.
            int numberOfMSraw = 0;
            hasMSraw = numberOfMSraw > 0;
            Console.WriteLine($"Found {numberOfMSraw} Raw MS Channels");

            numberOfMSraw += msnumber;
            Console.WriteLine($"Found {msnumber} Mass Spectra");

            // For example, 3 chromatograms of which 1 is MS, 2 traces, no raw UV and 1 Dad matrix
            // give 3 + 2 + 1 + 1 = 7.
            result += numberOfMSraw;
            return result;
        }

        private static void WriteMetadata(OLInjection aInjection, string aLocation, List<TMetadata> aSampleMetadata, BinaryWriter aWriter)
        {
            // A new list is filled so that the entries added below do not change the caller's
            // sample metadata.
            List<TMetadata> resultMetadata = new List<TMetadata>();

            foreach (TMetadata metadata in aSampleMetadata)
                resultMetadata.Add(metadata);

            TBase.AddMetadata(ref resultMetadata, "Acquisition.Timestamp", aInjection.Acquired?.ModificationDate, false);
            TBase.AddMetadata(ref resultMetadata, "Acquisition.Username", aInjection.Acquired?.User, false);
            TBase.AddMetadata(ref resultMetadata, "Volume.Value", aInjection.Volume, false);

            var apiService = TOpenlabInstance.GetDAApiService();
            var acquisitionMethod = apiService.GetAcquisitionMethodAsync(aInjection.Id, aLocation).GetAwaiter().GetResult();

            // Without an acquisition method, the three method entries are left out.
            if (acquisitionMethod != null)
            {
                TBase.AddMetadata(ref resultMetadata, "AcquisitionMethod.Name", acquisitionMethod.Name, false);
                TBase.AddMetadata(ref resultMetadata, "AcquisitionMethod.LastModification.Timestamp", acquisitionMethod.LastModification?.ModificationDate, false);
                TBase.AddMetadata(ref resultMetadata, "AcquisitionMethod.LastModification.Username", acquisitionMethod.LastModification?.User, false);
            }
            TBase.WriteMetadata(ref resultMetadata, aWriter);
            resultMetadata.Clear();
        }
    }
}
