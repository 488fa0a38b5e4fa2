/*
 * Exports each mass-spectrum signal in a raw data file as one channel record appended to a shared
 * binary stream, and counts those signals so the caller can size its channel list. Process opens
 * the file and, for each MS signal, extracts a total-ion chromatogram. It requests one spectrum at
 * each of the chromatogram's retention times, then writes the header, the channel metadata and
 * every spectrum's metadata, time and X/Y arrays. The incoming id is the last id already used, and
 * each MS signal pre-increments it. The two WriteMetadata overloads build key/value lists and hand
 * them to TBase for serialization.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Agilent.OpenLab.RawData;
using Agilent.OpenLab.Framework.DataAccess.CoreType;
using Agilent.OpenLab.Framework.DataAccess.CoreTypes;

namespace openlab2mcds.Tornero
{
    /// <summary>
    /// Export MS channel from Raw data
    /// </summary>
    internal class T2DChannelMSRaw
    {

        /// <summary>
        /// Process MS channel
        /// </summary>
        /// <param name="aId">Chanel ID</param>
        /// <param name="aChannelCount">Channel count</param>
        /// <param name="fileLocation">Source file location</param>
        /// <param name="aWriter">Filestream</param>
        /// <returns>Sucess</returns>
        internal static bool Process(int aId, int aChannelCount, string fileLocation, BinaryWriter aWriter)
        {
            // The id and stream position after the last channel written whole.
            int writtenId = aId;
            // Captured before anything is written, so if the first MS channel fails, the stream is
            // cut back to where this call began.
            long writtenPosition = aWriter.BaseStream.Position;
            // Any failure in this block, including the checks that throw below, is caught once for
            // the whole file: a half-written channel is cut off, and the failed channel and each
            // one after it up to aChannelCount get an ERROR record.
            try
            {
                // The provider needs both the open reader and the file path. The using blocks
                // dispose all three in reverse order when the loop ends or an exception leaves it.
                using (var rawDataStream = File.OpenRead(fileLocation))
                using (var rawDataReader = new RawDataReader(rawDataStream))
                using (var msStreamsLocalFsProvider = new MsStreamsLocalFsProvider(rawDataReader, fileLocation))
                {
                    foreach (var item in rawDataReader.Signals)
                    {
                        // Non-MS signals are skipped without using an id, which matches
                        // GetMSChannelsCount, since that method counts only MSSpectra signals.
                        if (item.TypeOfSignal != SignalType.MSSpectra) continue;

                        // The pre-increment both logs and assigns this channel's id: with aId 3 on
                        // entry, the first MS signal becomes channel 4.
                        TLogger.Info($"Channel {++aId} (MS) of {aChannelCount}");
                        var traceId = item.TraceId;
                        // Only the total ion chromatogram is requested; its X values (retention
                        // times) become the time grid for the spectra requested below.
                        var extractionParameters =
                            new ChromatogramExtractionParameters
                            {
                                ExtractionType = ChromatogramExtractionType.JustTic
                            };

                        IChromData chromatogram = null;
                        // An extraction failure is only logged here. The chromatogram stays null,
                        // and the null check below turns that into the thrown "Retention times not
                        // found!" error, which reaches the outer catch.
                        try
                        {
                            chromatogram = rawDataReader.ExtractChromatogram(msStreamsLocalFsProvider, traceId, extractionParameters);
                        }
                        catch (Exception err)
                        {
                            TLogger.Error(err.Message);
                        }

                        int spectraCount = 0;
                        var TICRetentionTimes = chromatogram?.Data.XValues;
                        if (TICRetentionTimes == null) throw new Exception("Retention times not found!");

                        var spectraExtractionParams = new List<SpectrumExtractionParameters>();
                        if (chromatogram != null && TICRetentionTimes != null)
                        {
                            // One spectrum is requested per retention time; this count is written
                            // to the stream and later checked against what the extraction returns.
                            spectraCount = TICRetentionTimes.Length;
                            TLogger.Info($" - Spectra size: {spectraCount}");
                            // An empty chromatogram fails the channel instead of producing a
                            // record with zero spectra.
                            if (spectraCount == 0) throw new Exception("Spectra not found!");
                            foreach (var time in TICRetentionTimes)
                            {
                                // Min, max and the single foreground range all use the same
                                // instant, so each request targets the spectrum at exactly that
                                // time in minutes. For example, times [0.1, 0.2] give two
                                // requests.
                                spectraExtractionParams.Add(new SpectrumExtractionParameters
                                {
                                    MaxExtractionTime = time,
                                    MinExtractionTime = time,
                                    TimeUnit = Agilent.OpenLab.Framework.DataAccess.CoreTypes.TimeUnit.Minutes,
                                    ForegroundTimeRanges = new List<TimeRange>
                                    {
                                         new TimeRange
                                         {
                                             BeginTime = time,
                                             EndTime = time
                                         }
                                    }
                                });
                            }
                        }

                        var extractedSignalDataContainers =
                            rawDataReader.ExtractSpectra(msStreamsLocalFsProvider, traceId, spectraExtractionParams);
                        // The write loop pairs container i with TICRetentionTimes[i], so exactly
                        // one container per requested time is required. A different count is
                        // thrown as an error rather than writing mismatched times.
                        if (extractedSignalDataContainers.Count() != spectraCount)
                            throw new Exception($"Spectra count {extractedSignalDataContainers.Count()} != TIC size {spectraCount}");

                        // Supplies the acquisition-details keys of the channel metadata; the
                        // overload leaves those keys out when this is null.
                        var signalInformation = rawDataReader.GetSignalInformation(msStreamsLocalFsProvider, traceId);

                        // Store header
                        aWriter.Write(aId);

                        // Channel name
                        TBase.WriteString(item.ChannelName, aWriter);

                        // Data block begin
                        TDataBlock dataBlockBegin = new TDataBlock();
                        // The begin marker is a TDataBlock stored with StartStore immediately
                        // followed by EndStore, with nothing written between them.
                        dataBlockBegin.StartStore(aWriter);
                        dataBlockBegin.EndStore(aWriter);

                        // Metadata
                        aWriter.Write('\u0004');
                        // Channel-level metadata: the properties from the file's signal list plus
                        // the acquisition details from signalInformation.
                        WriteMetadata(item, signalInformation, aWriter);

                        // Spectra size
                        aWriter.Write(spectraCount);
                        // Progress text that ReplaceLine overwrites in place for each spectrum.
                        TLogger.Interactive(" - Processing: ");

                        // Write spectre
                        if (spectraCount > 0 && TICRetentionTimes != null)
                        {
                            for (int i = 0; i < spectraCount; i++)
                            {
                                // Integer percentage; with 3 spectra, i = 0 gives 100*1/3 = 33 and
                                // the last spectrum gives 100.
                                int percent = 100 * (i + 1) / spectraCount;
                                TLogger.ReplaceLine($" - Processing: {percent,3:D}%    ");
                                // Spectrum numbers are 1-based within the channel.
                                aWriter.Write(i+1);
                                // Per-spectrum metadata comes before the time and data, in the
                                // same order the UV exporter uses.
                                WriteMetadata(extractedSignalDataContainers.ElementAt(i).SignalData, aWriter);
                                // The retention time at which this spectrum was requested, not a
                                // time read back from the extracted spectrum.
                                aWriter.Write(TICRetentionTimes[i]);
                                // Data block begin
                                if (extractedSignalDataContainers.ElementAt(i).SignalData.Data == null)
                                    aWriter.Write(0);
                                else
                                {
                                    var X = extractedSignalDataContainers.ElementAt(i).SignalData.Data.XValues;
                                    var Y = extractedSignalDataContainers.ElementAt(i).SignalData.Data.YValues;
                                    // A spectrum whose Data is null gets point count 0 and no
                                    // arrays. Otherwise the count is followed by all X values as
                                    // doubles, then all Y values.
                                    aWriter.Write(X.Length);
                                    if (X.Length > 0)
                                    {
                                        // The buffer is sized from X and reused for Y. For
                                        // example, 250 points give a 2000-byte buffer written
                                        // twice. If Y is shorter than X, BlockCopy throws and the
                                        // channel fails in the outer catch.
                                        var buffer = new byte[X.Length * sizeof(double)];
                                        // BlockCopy copies the array's bytes in the machine's
                                        // native byte order, so the whole array goes out in one
                                        // Write instead of one call per value.
                                        Buffer.BlockCopy(X, 0, buffer, 0, buffer.Length);
                                        aWriter.Write(buffer);
                                        Buffer.BlockCopy(Y, 0, buffer, 0, buffer.Length);
                                        aWriter.Write(buffer);
                                    }         
                                }

                            }
                            // end line don't mind.
                            TLogger.ReplaceLine($"                                  ");
                            // Blanks out the progress text, then leaves an empty line.
                            TLogger.ReplaceLine($"");

                        }

                        // Data block end
                        TDataBlock dataBlockEnd = new TDataBlock();
                        // The end marker closes the channel; only after it does the channel count
                        // as written whole.
                        dataBlockEnd.StartStore(aWriter);
                        dataBlockEnd.EndStore(aWriter);
                        // Both values advance together and only here, so the catch truncates
                        // exactly to the boundary of the last complete channel.
                        writtenId = aId;
                        writtenPosition = aWriter.BaseStream.Position;
                    }

                }

            }
            catch (Exception err)
            {
                // The ERROR records take the ids after the last channel written whole, so the
                // first one is the channel that failed.
                TLogger.Error(err.Message);
                // Flushing first pushes bytes still held by the writer into the stream, so the
                // SetLength cut also removes them.
                aWriter.Flush();
                // This requires a BaseStream that supports seeking and writing; otherwise
                // SetLength throws from inside the catch.
                aWriter.BaseStream.SetLength(writtenPosition);
                // For example, with writtenId 4 and aChannelCount 7, ERROR records get ids 5, 6
                // and 7. If writtenId already equals aChannelCount, none are written.
                for (aId = writtenId + 1; aId <= aChannelCount; aId++)
                {
                    // Store header indicator error
                    aWriter.Write(aId);
                    // The channel name is replaced by the literal "ERROR". The rest of the record
                    // follows the same layout as a real channel up to the spectra count.
                    TBase.WriteString("ERROR", aWriter);

                    // Data block begin
                    TDataBlock dataBlockBegin = new TDataBlock();
                    dataBlockBegin.StartStore(aWriter);
                    dataBlockBegin.EndStore(aWriter);

                    // Metadata
                    aWriter.Write('\u0004');
                    // An empty list, so the metadata section is present but holds no entries.
                    List<TMetadata> metadataList = new List<TMetadata>();

                    TBase.WriteMetadata(ref metadataList, aWriter);
                    metadataList.Clear();

                    // The spectra count is written as 0.
                    aWriter.Write(0);
                }
                // False tells the caller that ERROR records replaced the failed channels; the
                // writer is left positioned after them.
                return false;
            }

            // Also returned when the file has no MS signals, in which case nothing is written.
            return true;
        }

        /// <summary>
        /// Returns channel count in MS file
        /// </summary>
        /// <param name="aInjectionPath">Raw data file location</param>
        /// <returns>MS channel count</returns>
        internal static int GetMSChannelsCount(string aInjectionPath)
        {
            // The result stays 0 for a file without MS signals.
            int result = 0;
            try
            {
                // The file is opened the same way as in Process, so the count matches the number
                // of signals Process would try to export.
                using (var rawDataStream = File.OpenRead(aInjectionPath))
                using (var rawDataReader = new RawDataReader(rawDataStream))
                using (var msStreamsLocalFsProvider = new MsStreamsLocalFsProvider(rawDataReader, aInjectionPath))
                {
                    foreach (var item in rawDataReader.Signals)
                    {
                        // Only MSSpectra signals count, which matches the filter in Process.
                        if (item.TypeOfSignal == SignalType.MSSpectra) result++;
                    }
                }
            }
            catch (Exception err)
            {
                TLogger.Error(err.Message);
                // Any failure to open or read the file is logged and reported as 0 channels, which
                // looks the same as a file with no MS signals.
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Write signal metadata to stream
        /// </summary>
        /// <param name="aSignalData">Metadata source</param>
        /// <param name="aWriter">Stream write</param>
        private static void WriteMetadata(ISpectrumData aSignalData, BinaryWriter aWriter)
        {
            // Per-spectrum metadata, built from the extracted spectrum's own properties and
            // acquisition details.
            List<TMetadata> metadataList = new List<TMetadata>();

            // Every entry here passes the extra true argument, which the channel-level overload
            // does not; TBase decides what that flag does.
            TBase.AddMetadata(ref metadataList, "Name", aSignalData.Name, true);
            TBase.AddMetadata(ref metadataList, "Description", aSignalData.Description, true);
            TBase.AddMetadata(ref metadataList, "Time", aSignalData.Time, true);
            TBase.AddMetadata(ref metadataList, "TimeUnit", aSignalData.TimeUnit.ToString(), true);
            TBase.AddMetadata(ref metadataList, "XUnit", aSignalData.XUnit.ToString(), true);
            TBase.AddMetadata(ref metadataList, "YUnit", aSignalData.YUnit, true);
            // MsAcquisitionDetails is used without a null check. If it is null, the
            // NullReferenceException reaches Process's outer catch and fails the channel.
            TBase.AddMetadata(ref metadataList, "MsSpectrumStorageMode", aSignalData.MsAcquisitionDetails.MsSpectrumStorageMode.ToString(), true);
            TBase.AddMetadata(ref metadataList, "CollisionEnergy", aSignalData.MsAcquisitionDetails.CollisionEnergy, true);
            TBase.AddMetadata(ref metadataList, "FragmentorVoltage", aSignalData.MsAcquisitionDetails.FragmentorVoltage, true);
            TBase.AddMetadata(ref metadataList, "IonizationMode", aSignalData.MsAcquisitionDetails.IonizationMode.ToString(), true);
            TBase.AddMetadata(ref metadataList, "IonPolarity", aSignalData.MsAcquisitionDetails.IonPolarity.ToString(), true);
            TBase.AddMetadata(ref metadataList, "MsScanType", aSignalData.MsAcquisitionDetails.MsScanType.ToString(), true);
            TBase.AddMetadata(ref metadataList, "MsLevels", aSignalData.MsAcquisitionDetails.MsLevels.ToString(), true);
            TBase.AddMetadata(ref metadataList, "QuadDetectorGain", aSignalData.MsAcquisitionDetails.QuadDetectorGain, true);
            TBase.AddMetadata(ref metadataList, "QuadElectronMultiplierVoltage", aSignalData.MsAcquisitionDetails.QuadElectronMultiplierVoltage, true);

            // The list is local, so clearing it afterwards has no effect outside this method.
            TBase.WriteMetadata(ref metadataList, aWriter);
            metadataList.Clear();
        }

        /// <summary>
        /// Write signal metadata from iSignal
        /// </summary>
        /// <param name="aSignalMetadata">Metadata source</param>
        /// <param name="signalInformation">MS signal</param>
        /// <param name="aWriter">Stream write</param>
        private static void WriteMetadata(SignalMetadata aSignalMetadata, ISignalInformation signalInformation, BinaryWriter aWriter)
        {
            // Channel-level metadata. Keys are added in a fixed order, with the acquisition keys
            // appended only when signalInformation is present.
            List<TMetadata> metadataList = new List<TMetadata>();

            // Tags the record type with the same value the UV exporter writes at matrix level.
            TBase.AddMetadata(ref metadataList, "TORNERO.Type", "Signal");
            TBase.AddMetadata(ref metadataList, "DetectorType", aSignalMetadata.DetectorType.ToString());
            TBase.AddMetadata(ref metadataList, "Description", aSignalMetadata.Description);
            TBase.AddMetadata(ref metadataList, "TypeOfSignal", aSignalMetadata.TypeOfSignal.ToString());
            TBase.AddMetadata(ref metadataList, "DeviceNumber", aSignalMetadata.DeviceNumber);
            TBase.AddMetadata(ref metadataList, "DeviceName", aSignalMetadata.DeviceName);
            TBase.AddMetadata(ref metadataList, "StartTime", aSignalMetadata.StartTime);
            TBase.AddMetadata(ref metadataList, "EndTime", aSignalMetadata.EndTime);
            TBase.AddMetadata(ref metadataList, "Min", aSignalMetadata.Min);
            TBase.AddMetadata(ref metadataList, "Max", aSignalMetadata.Max);
            TBase.AddMetadata(ref metadataList, "Units", aSignalMetadata.Units);
            TBase.AddMetadata(ref metadataList, "Slope", aSignalMetadata.Slope);
            TBase.AddMetadata(ref metadataList, "ScaleFactor", aSignalMetadata.ScaleFactor);
            TBase.AddMetadata(ref metadataList, "NumberOfRecords", aSignalMetadata.NumberOfRecords);
            TBase.AddMetadata(ref metadataList, "NumberOfValues", aSignalMetadata.NumberOfValues);
            TBase.AddMetadata(ref metadataList, "DataContentSequenceNumber", aSignalMetadata.DataContentSequenceNumber);
            TBase.AddMetadata(ref metadataList, "DataContentType", aSignalMetadata.DataContentType);
            TBase.AddMetadata(ref metadataList, "DataChannelDescription", aSignalMetadata.DataChannelDescription);
            TBase.AddMetadata(ref metadataList, "DataChannelName", aSignalMetadata.DataChannelName);
            
            if (signalInformation != null)
            {
                // Uses the same key names as the per-spectrum overload, so acquisition details
                // appear under identical keys at both levels. A null MSRawDataInformation or
                // AcquisitionDetails throws and fails the channel.
                TBase.AddMetadata(ref metadataList, "MsSpectrumStorageMode", signalInformation.MSRawDataInformation.AcquisitionDetails.MsSpectrumStorageMode.ToString());
                TBase.AddMetadata(ref metadataList, "CollisionEnergy", signalInformation.MSRawDataInformation.AcquisitionDetails.CollisionEnergy);
                TBase.AddMetadata(ref metadataList, "FragmentorVoltage", signalInformation.MSRawDataInformation.AcquisitionDetails.FragmentorVoltage);
                TBase.AddMetadata(ref metadataList, "IonizationMode", signalInformation.MSRawDataInformation.AcquisitionDetails.IonizationMode.ToString());
                TBase.AddMetadata(ref metadataList, "IonPolarity", signalInformation.MSRawDataInformation.AcquisitionDetails.IonPolarity.ToString());
                TBase.AddMetadata(ref metadataList, "MsScanType", signalInformation.MSRawDataInformation.AcquisitionDetails.MsScanType.ToString());
                TBase.AddMetadata(ref metadataList, "MsLevels", signalInformation.MSRawDataInformation.AcquisitionDetails.MsLevels.ToString());
                TBase.AddMetadata(ref metadataList, "QuadDetectorGain", signalInformation.MSRawDataInformation.AcquisitionDetails.QuadDetectorGain);
                TBase.AddMetadata(ref metadataList, "QuadElectronMultiplierVoltage", signalInformation.MSRawDataInformation.AcquisitionDetails.QuadElectronMultiplierVoltage);
            }
            TBase.WriteMetadata(ref metadataList, aWriter);
            metadataList.Clear();
        }

    }
}
