/*
 * Converts the UV-Vis signals of a raw injection data file into channel records on a binary
 * stream, reading spectra directly through RawDataReader. GetUVChannelsCount opens the file and
 * counts UV-Vis signals. Process opens it again, writes one record per such signal with each
 * stored spectrum and its axes, and advances the caller's channel index by reference. On failure
 * Process truncates to the last whole channel and uses the count to pad error records, so the
 * caller's index ends as if each UV channel had been written. The two WriteMetadata overloads
 * produce the channel and per-spectrum headers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Agilent.OpenLab.Framework.DataAccess;
using Agilent.OpenLab.Framework.DataAccess.CoreTypes;
using Agilent.OpenLab.Framework.DataAccess.Raw;
using Agilent.OpenLab.RawData;

namespace openlab2mcds.Tornero
{
    internal class T2DChannelUVRaw
    {
        /// <summary>
        /// Counts with the same UVVis filter as Process, so on success its result matches the
        /// number of records Process writes. Any exception, including a missing or unreadable file,
        /// gives 0. The nested using blocks close the reader and the stream either way.
        /// </summary>
        internal static int GetUVChannelsCount(string aInjectionPath)
        {
            var lChannelsCount = 0;
            try
            {
                using (var dataFile = File.OpenRead(aInjectionPath))
                {
                    using (var rawReader = new RawDataReader(dataFile))
                    {
                        foreach (var lSignalMetadata in rawReader.Signals)
                        {
                            if (lSignalMetadata.DetectorType != SpectraDetectorType.UVVis) continue;
                            lChannelsCount++;
                        }
                    }
                }
            }
            catch (Exception anException)
            {
                TLogger.Error(anException.Message);
                // A partial count from before the failure is discarded, so callers never get a
                // count that stops partway through the file.
                lChannelsCount = 0;
            }

            return lChannelsCount;
        }

        /// <summary>
        /// aChannelIdx is passed by reference and pre-incremented for each UV channel. On return it
        /// holds the number of the last record written, whether that record is whole or an error.
        /// </summary>
        internal static bool Process(ref int aChannelIdx,
            int aChannelCount,
            string aInjectionPath,
            BinaryWriter aWriter)
        {
            // The first channel of this file, and the index and stream position after the last
            // channel written whole.
            int lFirstIdx = aChannelIdx, lWrittenIdx = aChannelIdx;
            // Captured before the file is opened, so a failure to open it truncates nothing and
            // goes straight to the error records.
            long lWrittenPosition = aWriter.BaseStream.Position;
            try
            {
                using (var dataFile = File.OpenRead(aInjectionPath))
                {
                    using (var rawReader = new RawDataReader(dataFile))
                    {

                        foreach (var lSignalMetadata in rawReader.Signals)
                        {
                            if (lSignalMetadata.DetectorType != SpectraDetectorType.UVVis) continue;

                            var lTraceId = lSignalMetadata.TraceId;   
                            // Channel numbers continue the caller's sequence: entering with 4, the
                            // first UV channel is numbered 5.
                            TLogger.Info(string.Format("Channel {0} (DAD) of {1}", ++aChannelIdx, aChannelCount));
                            aWriter.Write(aChannelIdx);
                            TBase.WriteString(lSignalMetadata.ChannelName, aWriter);


                            var lChannelDataBlock = new TDataBlock();
                            lChannelDataBlock.StartStore(aWriter);
                            lChannelDataBlock.EndStore(aWriter);

                            aWriter.Write('\u0004');

                            WriteMetadata(lSignalMetadata, aWriter);

                            // Spectra are read after the channel header is already written, so a
                            // read failure rolls the header back.
                            var spectraData = rawReader.ReadSpectraData(lTraceId);
                            // Count() and ElementAt walk the sequence unless it is a list or
                            // collection. For a lazy sequence, each lookup below re-enumerates
                            // from the start.
                            var spectraTics = spectraData.Data.Count();

                            aWriter.Write(spectraTics);
                            TLogger.Info(string.Format(" - Spectra size: {0}", spectraTics));
                            TLogger.Interactive(" - Processing: ");

                            if (spectraTics > 0)
                            {
                                for (int lTicIndex = 0; lTicIndex < spectraTics; lTicIndex++)
                                {
                                    // Unlike the MS path, the progress line is redrawn for every
                                    // spectrum. With 3 spectra it shows 33, 66 and 100.
                                    var percent = 100 * (lTicIndex + 1) / (spectraTics);
                                    TLogger.ReplaceLine(string.Format(" - Processing: {0,3:D}%    ", percent));

                                    var spectrum = spectraData.Data.ElementAt(lTicIndex);

                                    // Each spectrum entry is its 1-based index, metadata and time,
                                    // then a point count and the points.
                                    aWriter.Write(lTicIndex + 1);
                                    WriteMetadata(spectrum, aWriter);

                                    aWriter.Write((double)spectrum.Time);


                                    // Missing data is written as a point count of 0 after the
                                    // index, metadata and time. The entry keeps its full header,
                                    // whereas the MS path writes 0 in place of the index.
                                    if (spectrum.Data is null)
                                    {
                                        aWriter.Write(0);
                                        continue;
                                    }


                                    var yValues = spectrum.Data.YValues;
                                    double[] xValues;

                                    if (yValues.Length > 0)
                                    {
                                        // Equidistant data carries only XMin and XStep, and the
                                        // axis is built by repeated addition: XMin 200, XStep 2
                                        // and four Y values give 200, 202, 204 and 206.
                                        if (spectrum.Data is EquidistantData equidistantData)
                                        {
                                            xValues = new double[yValues.Length];
                                            xValues[0] = equidistantData.XMin;
                                            for (int index = 1; index < yValues.Length; index++)
                                            {
                                                xValues[index] = xValues[index - 1] + equidistantData.XStep;
                                            }
                                        }
                                        else
                                        {
                                            xValues = spectrum.Data.XValues;
                                        }
                                    }
                                    else
                                    {
                                        xValues = new double[0];
                                    }

                                    // The point count is the Y length, and the X copy reads that
                                    // many doubles, so an X array shorter than Y makes BlockCopy
                                    // throw into the catch.
                                    aWriter.Write(yValues.Length);

                                    if (yValues.Length > 0)
                                    {
                                        // Raw 8-byte doubles in the machine's byte order, all X
                                        // values first and then all Y values, sharing one buffer.
                                        var dataBytes = new byte[yValues.Length * 8];
                                        Buffer.BlockCopy(xValues, 0, dataBytes, 0, dataBytes.Length);
                                        aWriter.Write(dataBytes);
                                        Buffer.BlockCopy(yValues, 0, dataBytes, 0, dataBytes.Length);
                                        aWriter.Write(dataBytes);
                                    }
                                }

                                // Overwriting with spaces and then an empty string clears the
                                // progress text before the next channel logs.
                                TLogger.ReplaceLine("                                  ");
                                TLogger.ReplaceLine("");
                            }

                            var lEODataBlock = new TDataBlock();
                            lEODataBlock.StartStore(aWriter);
                            lEODataBlock.EndStore(aWriter);
                            // The rollback point moves only after the closing block, so a failure
                            // anywhere inside the channel discards it entirely.
                            lWrittenIdx = aChannelIdx;
                            lWrittenPosition = aWriter.BaseStream.Position;
                        }
                    }
                }
            }
            catch (Exception anException)
            {
                // A half-written channel is cut off. The failed channel and each UV channel after
                // it get an error record, with the same layout as the MS path, so the record count
                // stays that of GetUVChannelsCount.
                TLogger.Error(anException.Message);
                aWriter.Flush();
                aWriter.BaseStream.SetLength(lWrittenPosition);
                // Example: entering at 2 with three UV channels, channel 3 written whole and
                // channel 4 failing gives lLastIdx = max(4, 2 + 3) = 5, so records 4 and 5 are
                // written. If the file cannot be opened, the count is 0 and max still yields one
                // error record at lWrittenIdx + 1.
                int lLastIdx = Math.Max(lWrittenIdx + 1, lFirstIdx + GetUVChannelsCount(aInjectionPath));
                for (aChannelIdx = lWrittenIdx + 1; aChannelIdx <= lLastIdx; aChannelIdx++)
                {
                    aWriter.Write(aChannelIdx);
                    TBase.WriteString("ERROR", aWriter);

                    var lChannelDataBlock = new TDataBlock();
                    lChannelDataBlock.StartStore(aWriter);
                    lChannelDataBlock.EndStore(aWriter);

                    aWriter.Write('\u0004');

                    var lMetadataList = new List<TMetadata>();
                    TBase.WriteMetadata(ref lMetadataList, aWriter);
                    lMetadataList.Clear();
                    aWriter.Write(0);
                }
                // The loop leaves the index one past lLastIdx, so resetting it lets the caller see
                // the last record number, as on success.
                aChannelIdx = lLastIdx;
                return false;
            }

            return true;
        }


        /// <summary>
        /// Per-spectrum header, with XUnit and YUnit written as their ToString text.
        /// </summary>
        private static void WriteMetadata(
            ISpectrumData aSpectrumData,
            BinaryWriter aWriter)
         {
            var lMetadataList = new List<TMetadata>();

            TBase.AddMetadata(ref lMetadataList, "Name", aSpectrumData.Name, true);
            TBase.AddMetadata(ref lMetadataList, "Description", aSpectrumData.Description, true);
            TBase.AddMetadata(ref lMetadataList, "XUnit", aSpectrumData.XUnit.ToString(), true);
            TBase.AddMetadata(ref lMetadataList, "YUnit", aSpectrumData.YUnit.ToString(), true);
            TBase.AddMetadata(ref lMetadataList, "Time", aSpectrumData.Time, true);
            TBase.AddMetadata(ref lMetadataList, "TimeUnit", aSpectrumData.TimeUnit, true);
            TBase.AddMetadata(ref lMetadataList, "TimeUnit", aSpectrumData.TimeUnit, true);

            TBase.WriteMetadata(ref lMetadataList, aWriter);
            lMetadataList.Clear();
        }
        /// <summary>
        /// Channel header: the fixed type marker, then the signal's descriptive, time range, value
        /// range, scaling and record-count fields, with enums written as their ToString text.
        /// </summary>
        private static void WriteMetadata(
            SignalMetadata aSignalMetadata,
            BinaryWriter aWriter)
        {
            var lMetadataList = new List<TMetadata>();

            TBase.AddMetadata(ref lMetadataList, "TORNERO.Type", "Signal", false);
            TBase.AddMetadata(ref lMetadataList, "DetectorType", aSignalMetadata.DetectorType.ToString(), false);
            TBase.AddMetadata(ref lMetadataList, "Description", aSignalMetadata.Description, false);
            TBase.AddMetadata(ref lMetadataList, "TypeOfSignal", aSignalMetadata.TypeOfSignal.ToString(), false);
            TBase.AddMetadata(ref lMetadataList, "DeviceNumber", aSignalMetadata.DeviceNumber, false);
            TBase.AddMetadata(ref lMetadataList, "DeviceName", aSignalMetadata.DeviceName, false);
            TBase.AddMetadata(ref lMetadataList, "StartTime", aSignalMetadata.StartTime, false);
            TBase.AddMetadata(ref lMetadataList, "EndTime", aSignalMetadata.EndTime, false);
            TBase.AddMetadata(ref lMetadataList, "Min", aSignalMetadata.Min, false);
            TBase.AddMetadata(ref lMetadataList, "Max", aSignalMetadata.Max, false);
            TBase.AddMetadata(ref lMetadataList, "Units", aSignalMetadata.Units, false);
            TBase.AddMetadata(ref lMetadataList, "Slope", aSignalMetadata.Slope, false);
            TBase.AddMetadata(ref lMetadataList, "ScaleFactor", aSignalMetadata.ScaleFactor, false);
            TBase.AddMetadata(ref lMetadataList, "NumberOfRecords", aSignalMetadata.NumberOfRecords, false);
            TBase.AddMetadata(ref lMetadataList, "NumberOfValues", aSignalMetadata.NumberOfValues, false);
            TBase.AddMetadata(ref lMetadataList, "DataContentSequenceNumber", aSignalMetadata.DataContentSequenceNumber, false);
            TBase.AddMetadata(ref lMetadataList, "DataContentType", aSignalMetadata.DataContentType, false);
            TBase.AddMetadata(ref lMetadataList, "DataChannelDescription", aSignalMetadata.DataChannelDescription, false);
            TBase.AddMetadata(ref lMetadataList, "DataChannelName", aSignalMetadata.DataChannelName, false);

            TBase.WriteMetadata(ref lMetadataList, aWriter);
            lMetadataList.Clear();
        }

    }

}
