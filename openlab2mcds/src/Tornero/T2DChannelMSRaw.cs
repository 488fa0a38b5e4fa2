/*
 * Converts the mass-spectrometry signals of a raw data file into channel records on a shared
 * binary writer, and counts those signals separately. Process opens the file through RawDataReader
 * and MsStreamsLocalFsProvider. For each mass signal it extracts an average-spectrum chromatogram,
 * and each of that chromatogram's retention times drives one spectrum extraction. A channel's
 * bytes are written only once its chromatogram and spectra are in hand, and the writer position
 * after each whole record is saved so a failure can roll back to it. GetMSChannelsCount walks the
 * same signal list with the same SignalType.Mass filter.
 */
using Agilent.OpenLab.Framework.DataAccess.CoreType;
using Agilent.OpenLab.Framework.DataAccess.CoreTypes;
using Agilent.OpenLab.RawData;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace openlab2mcds.Tornero
{
    class T2DChannelMSRaw
    {
        /// <summary>
        /// Writes one channel record per mass signal in the file, numbering them from aId + 1. If
        /// anything throws, a half-written channel is cut off, a placeholder record named "ERROR"
        /// is written for the failed channel and each one after it up to aChannelCount, and false
        /// is returned, so the record count stays aligned with the channel count even when reading
        /// fails partway.
        /// </summary>
        internal static bool Process(int aId, int aChannelCount, string fileLocation, BinaryWriter aWriter)
        {
            // The index and stream position after the last channel written whole.
            int writtenId = aId;
            long writtenPosition = aWriter.BaseStream.Position;
            try
            {
                // The three disposables are nested so the provider is disposed first and the file
                // stream last; they stay open for the whole loop because every extraction call
                // below takes both the reader and the provider.
                using (FileStream filestream = System.IO.File.OpenRead(fileLocation))
                using (RawDataReader reader = new RawDataReader(filestream))
                using (MsStreamsLocalFsProvider streamsProvider = new MsStreamsLocalFsProvider(reader, fileLocation))
                {
                    foreach (var signal in reader.Signals)
                    {
                        // Non-mass signals are skipped before aId is incremented, so channel
                        // numbers count mass signals only.
                        if (signal.TypeOfSignal != SignalType.Mass)
                            continue;

                        TLogger.Info($"Channel {++aId} (MS) of {aChannelCount}");

                        string traceId = signal.TraceId;
                        // The chromatogram is used only for its X values, the retention times, and
                        // each of those becomes the time of one spectrum request.
                        var extractionParam = new ChromatogramExtractionParameters { ExtractionType = ChromatogramExtractionType.AverageSpectrum };

                        IChromData chromTic = null;

                        // A failed extraction is only logged here and leaves chromTic null; the
                        // null check below then throws into the outer catch, so the channel still
                        // ends in the rollback path.
                        try
                        {
                            chromTic = reader.ExtractChromatogram(streamsProvider, traceId, extractionParam);
                        }
                        catch (Exception ex)
                        {
                            TLogger.Error(ex.Message);
                        }

                        int xLen = 0;

                        var xValues = chromTic?.Data.XValues;

                        if (xValues == null)
                        {
                            throw new Exception("Retention times not found!");
                        }

                        var spectraExtractionParams = new List<SpectrumExtractionParameters>();

                        if (chromTic != null && xValues != null)
                        {
                            xLen = xValues.Length;
                            TLogger.Info($" - Spectra size: {xLen}");
                            // An empty time axis also aborts the channel, so every record this
                            // loop writes holds at least one spectrum.
                            if (xLen == 0)
                            {
                                throw new Exception("Spectra not found!");
                            }

                            // Each request pins Min, Max and a zero-width foreground range to the
                            // same time, one request per retention time; times 0.50 and 0.51 give
                            // two requests, each bounded at its own time on both ends.
                            foreach (var xValue in xValues)
                            {
                                spectraExtractionParams.Add(new SpectrumExtractionParameters
                                {
                                    MaxExtractionTime = xValue,
                                    MinExtractionTime = xValue,
                                    TimeUnit = TimeUnit.Minutes,
                                    ForegroundTimeRanges = new List<TimeRange>() { new TimeRange { BeginTime = xValue, EndTime = xValue } }
                                });
                            }
                        }

                        // The loop below pairs extractedSpectra by position with xValues, which
                        // the count check guards; nothing for this channel has been written yet if
                        // either check throws.
                        var extractedSpectra = reader.ExtractSpectra(streamsProvider, traceId, spectraExtractionParams);

                        if (extractedSpectra.Count() != xLen)
                        {
                            throw new Exception($"Spectra count {extractedSpectra.Count()} != TIC size {xLen}");
                        }

                        var signalInformation = reader.GetSignalInformation(streamsProvider, traceId);

                        aWriter.Write(aId);
                        TBase.WriteString(signal.ChannelName, aWriter);

                        var dataBlockBegin = new TDataBlock();

                        dataBlockBegin.StartStore(aWriter);
                        dataBlockBegin.EndStore(aWriter);

                        aWriter.Write('\u0004');

                        WriteMetadata(signal, signalInformation, aWriter);

                        aWriter.Write(xLen);

                        TLogger.Interactive(" - Processing: ");

                        if (xLen > 0 && xValues != null)
                        {
                            for (int iy = 0; iy < xLen; iy++)
                            {
                                // Multiplying before dividing keeps the integer percent exact
                                // enough to reach 100 on the last spectrum; with xLen 3 it prints
                                // 33, 66, 100.
                                int percent = (100 * (iy + 1) / xLen);
                                TLogger.ReplaceLine($" - Processing: {percent,3:D}%    ");

                                // Per-spectrum layout: 1-based index, spectrum metadata, retention
                                // time, point count, then all X values followed by all Y values as
                                // raw doubles.
                                aWriter.Write(iy + 1);
                                WriteMetadata(extractedSpectra.ElementAt(iy).SignalData, aWriter);
                                aWriter.Write(xValues[iy]);

                                // A spectrum without data still gets its index, metadata and time,
                                // but a zero point count and no arrays.
                                if (extractedSpectra.ElementAt(iy).SignalData.Data == null)
                                {
                                    aWriter.Write(0);
                                    continue;
                                }

                                double[] xVals = extractedSpectra.ElementAt(iy).SignalData.Data.XValues;
                                double[] yVals = extractedSpectra.ElementAt(iy).SignalData.Data.YValues;

                                int size = xVals.Length;
                                aWriter.Write(size);

                                if (size != 0)
                                {
                                    // Eight bytes per double, so 1,000 points give an 8,000-byte
                                    // buffer. The buffer is reused for Y, so BlockCopy needs yVals
                                    // to hold at least as many values as xVals or it throws into
                                    // the outer catch. BlockCopy copies in-memory bytes, so byte
                                    // order is the running machine's.
                                    byte[] buffer = new byte[size * 8];

                                    Buffer.BlockCopy(xVals, 0, buffer, 0, buffer.Length);
                                    aWriter.Write(buffer);

                                    Buffer.BlockCopy(yVals, 0, buffer, 0, buffer.Length);
                                    aWriter.Write(buffer);
                                }
                            }

                            // Blanks the progress line and then empties it.
                            TLogger.ReplaceLine($"                                  ");
                            TLogger.ReplaceLine($"");
                        }

                        // The closing data block completes the record; only after it are the
                        // checkpoint id and position advanced, so a throw anywhere above rolls
                        // back the whole channel.
                        var dataBlockEnd = new TDataBlock();

                        dataBlockEnd.StartStore(aWriter);
                        dataBlockEnd.EndStore(aWriter);
                        writtenId = aId;
                        writtenPosition = aWriter.BaseStream.Position;
                    }
                }
            }
            catch (Exception ex)
            {
                TLogger.Error(ex.Message);
                // Flushing first keeps pending writer bytes from landing after the stream is cut
                // back to the end of the last whole channel.
                aWriter.Flush();
                aWriter.BaseStream.SetLength(writtenPosition);

                // Pads from the failed channel up to aChannelCount; with aId 0, channels 1 to 3
                // written and aChannelCount 5, records 4 and 5 are ERROR. If writtenId already
                // reaches aChannelCount, nothing is padded.
                for (aId = writtenId + 1; aId <= aChannelCount; aId++)
                {
                    aWriter.Write(aId);
                    TBase.WriteString($"ERROR", aWriter);

                    var dataBlockBegin = new TDataBlock();

                    dataBlockBegin.StartStore(aWriter);
                    dataBlockBegin.EndStore(aWriter);

                    aWriter.Write('\u0004');

                    // An empty metadata list and a zero spectrum count give the placeholder the
                    // same shape as a real record.
                    var emptyMetadata = new List<TMetadata>();
                    TBase.WriteMetadata(ref emptyMetadata, aWriter);
                    emptyMetadata.Clear();

                    aWriter.Write(0);
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Counts mass signals using the same open sequence as Process. Any exception, including
        /// failure to open the file, is logged and reported as 0, so an unreadable file and one
        /// without mass signals look the same to the caller.
        /// </summary>
        internal static int GetMSChannelsCount(string aInjectionPath)
        {
            int result = 0;

            try
            {
                using (FileStream filestream = System.IO.File.OpenRead(aInjectionPath))
                using (RawDataReader reader = new RawDataReader(filestream))
                using (MsStreamsLocalFsProvider streamsProvider = new MsStreamsLocalFsProvider(reader, aInjectionPath))
                {
                    foreach (var signal in reader.Signals)
                    {
                        if (signal.TypeOfSignal == SignalType.Mass)
                            result += 1;
                    }
                }
            }
            catch (Exception ex)
            {
                TLogger.Error(ex.Message);
                result = 0;
            }

            return result;
        }

        /// <summary>
        /// Spectrum-level metadata of fifteen fixed keys. Enum values are stored via ToString as
        /// their names, and every entry is added with the flag true, where the channel-level
        /// overload passes false.
        /// </summary>
        private static void WriteMetadata(ISpectrumData aSignalData, BinaryWriter aWriter)
        {
            var metaData = new List<TMetadata>();

            TBase.AddMetadata(ref metaData, "Name", aSignalData.Name, true);
            TBase.AddMetadata(ref metaData, "Description", aSignalData.Description, true);
            TBase.AddMetadata(ref metaData, "Time", aSignalData.Time, true);
            TBase.AddMetadata(ref metaData, "TimeUnit", aSignalData.TimeUnit.ToString(), true);
            TBase.AddMetadata(ref metaData, "XUnit", aSignalData.XUnit.ToString(), true);
            TBase.AddMetadata(ref metaData, "YUnit", aSignalData.YUnit, true);
            TBase.AddMetadata(ref metaData, "MsSpectrumStorageMode", aSignalData.MsAcquisitionDetails.MsSpectrumStorageMode.ToString(), true);
            TBase.AddMetadata(ref metaData, "CollisionEnergy", aSignalData.MsAcquisitionDetails.CollisionEnergy, true);
            TBase.AddMetadata(ref metaData, "FragmentorVoltage", aSignalData.MsAcquisitionDetails.FragmentorVoltage, true);
            TBase.AddMetadata(ref metaData, "IonizationMode", aSignalData.MsAcquisitionDetails.IonizationMode.ToString(), true);
            TBase.AddMetadata(ref metaData, "IonPolarity", aSignalData.MsAcquisitionDetails.IonPolarity.ToString(), true);
            TBase.AddMetadata(ref metaData, "MsScanType", aSignalData.MsAcquisitionDetails.MsScanType.ToString(), true);
            TBase.AddMetadata(ref metaData, "MsLevels", aSignalData.MsAcquisitionDetails.MsLevels.ToString(), true);
            TBase.AddMetadata(ref metaData, "QuadDetectorGain", aSignalData.MsAcquisitionDetails.QuadDetectorGain, true);
            TBase.AddMetadata(ref metaData, "QuadElectronMultiplierVoltage", aSignalData.MsAcquisitionDetails.QuadElectronMultiplierVoltage, true);

            TBase.WriteMetadata(ref metaData, aWriter);
            metaData.Clear();
        }

        /// <summary>
        /// Channel-level metadata: the signal fields, tagged TORNERO.Type = Signal, then the same
        /// nine acquisition keys as the spectrum overload, which are added only when
        /// GetSignalInformation returned non-null.
        /// </summary>
        private static void WriteMetadata(SignalMetadata aSignalMetadata, ISignalInformation signalInformation, BinaryWriter aWriter)
        {
            var metaData = new List<TMetadata>();

            TBase.AddMetadata(ref metaData, "TORNERO.Type", "Signal", false);
            TBase.AddMetadata(ref metaData, "DetectorType", aSignalMetadata.DetectorType.ToString(), false);
            TBase.AddMetadata(ref metaData, "Description", aSignalMetadata.Description, false);
            TBase.AddMetadata(ref metaData, "TypeOfSignal", aSignalMetadata.TypeOfSignal.ToString(), false);
            TBase.AddMetadata(ref metaData, "DeviceNumber", aSignalMetadata.DeviceNumber, false);
            TBase.AddMetadata(ref metaData, "DeviceName", aSignalMetadata.DeviceName, false);
            TBase.AddMetadata(ref metaData, "StartTime", aSignalMetadata.StartTime, false);
            TBase.AddMetadata(ref metaData, "EndTime", aSignalMetadata.EndTime, false);
            TBase.AddMetadata(ref metaData, "Min", aSignalMetadata.Min, false);
            TBase.AddMetadata(ref metaData, "Max", aSignalMetadata.Max, false);
            TBase.AddMetadata(ref metaData, "Units", aSignalMetadata.Units, false);
            TBase.AddMetadata(ref metaData, "Slope", aSignalMetadata.Slope, false);
            TBase.AddMetadata(ref metaData, "ScaleFactor", aSignalMetadata.ScaleFactor, false);
            TBase.AddMetadata(ref metaData, "NumberOfRecords", aSignalMetadata.NumberOfRecords, false);
            TBase.AddMetadata(ref metaData, "NumberOfValues", aSignalMetadata.NumberOfValues, false);
            TBase.AddMetadata(ref metaData, "DataContentSequenceNumber", aSignalMetadata.DataContentSequenceNumber, false);
            TBase.AddMetadata(ref metaData, "DataContentType", aSignalMetadata.DataContentType, false);
            TBase.AddMetadata(ref metaData, "DataChannelDescription", aSignalMetadata.DataChannelDescription, false);
            TBase.AddMetadata(ref metaData, "DataChannelName", aSignalMetadata.DataChannelName, false);

            if (signalInformation != null)
            {
                TBase.AddMetadata(ref metaData, "MsSpectrumStorageMode", signalInformation.MSRawDataInformation.AcquisitionDetails.MsSpectrumStorageMode.ToString(), false);
                TBase.AddMetadata(ref metaData, "CollisionEnergy", signalInformation.MSRawDataInformation.AcquisitionDetails.CollisionEnergy, false);
                TBase.AddMetadata(ref metaData, "FragmentorVoltage", signalInformation.MSRawDataInformation.AcquisitionDetails.FragmentorVoltage, false);
                TBase.AddMetadata(ref metaData, "IonizationMode", signalInformation.MSRawDataInformation.AcquisitionDetails.IonizationMode.ToString(), false);
                TBase.AddMetadata(ref metaData, "IonPolarity", signalInformation.MSRawDataInformation.AcquisitionDetails.IonPolarity.ToString(), false);
                TBase.AddMetadata(ref metaData, "MsScanType", signalInformation.MSRawDataInformation.AcquisitionDetails.MsScanType.ToString(), false);
                TBase.AddMetadata(ref metaData, "MsLevels", signalInformation.MSRawDataInformation.AcquisitionDetails.MsLevels.ToString(), false);
                TBase.AddMetadata(ref metaData, "QuadDetectorGain", signalInformation.MSRawDataInformation.AcquisitionDetails.QuadDetectorGain, false);
                TBase.AddMetadata(ref metaData, "QuadElectronMultiplierVoltage", signalInformation.MSRawDataInformation.AcquisitionDetails.QuadElectronMultiplierVoltage, false);
            }

            TBase.WriteMetadata(ref metaData, aWriter);
            metaData.Clear();
        }
    }
}
