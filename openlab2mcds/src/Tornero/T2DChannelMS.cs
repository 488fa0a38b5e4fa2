/*
 * Converts each MS chromatogram in a map into a channel record on a binary stream, pulling spectra
 * from the data-access API service one chromatogram point at a time. Process walks the map, skips
 * non-MS detectors, extracts one spectrum per X point, then fetches each spectrum's signal and
 * writes its axes as raw doubles. The two WriteMetadata overloads supply the channel header, built
 * from the first spectrum's acquisition details, and a per-spectrum header. Process records the
 * stream offset after each whole channel, so a failure can truncate back to it and pad the
 * remaining channels with error records.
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
    /// <summary>
    /// Holds only static members and keeps no state between calls, so each Process call stands
    /// alone.
    /// </summary>
    internal class T2DChannelMS
    {
        /// <summary>
        /// aId is a local copy and is bumped once per MS channel, so the caller's counter does not
        /// move. Any exception cuts off a half-written channel, writes an "ERROR" record for the
        /// failed channel and each one after it up to aChannelCount, and returns false; channels
        /// that were already written whole stay in the stream.
        /// </summary>
        internal static bool Process(int aId,
            int aChannelCount,
            Dictionary<OLChromatogram, TChromatogram.TChromatogramData> aChromMap,
            BinaryWriter aWriter,
            string aInjectionId,
            string aLocation)
        {

            // The index and stream position after the last channel written whole.
            int lWrittenId = aId;
            // Captured before any write, so a failure in the first MS channel truncates back to
            // where the stream stood on entry.
            long lWrittenPosition = aWriter.BaseStream.Position;
            try
            {


                // Channels are numbered in the order the dictionary yields its keys.
                foreach (OLChromatogram chrom in aChromMap.Keys)
                {
                    // A chromatogram without a Detector yields null from the ?. chain and is
                    // skipped like any non-MS one. The match on "Ms" is exact and case-sensitive.
                    if (chrom.Detector?.DetectorTypeDto != "Ms")
                    {
                        continue;
                    }


                    // The pre-increment makes aId the number of this channel, so with aId 2 on
                    // entry the first MS channel is numbered 3.
                    TLogger.Info(string.Format("Channel {0} (MS) of {1}", ++aId, aChannelCount));
                    if (!aChromMap.TryGetValue(chrom, out var lChromData))
                    {
                        throw new Exception("Invalid chromatogram data.");
                    }

                    var service = TOpenlabInstance.GetDAApiService();
                    var spectra = new List<OLExtractedSpectrum>();
                    var spectraTimes = new List<double>();
                    // One spectrum is requested per X point of the chromatogram, so this count is
                    // the upper bound on the spectra written.
                    var spectraTics = lChromData.XData.Count;
                    var timeUnit = lChromData.XUnit;
                    TLogger.Info(string.Format(" - Spectra size: {0}", spectraTics));
                    TLogger.Interactive(" - Processing Extaction of Spectra: ");

                    for (int lTicIndex = 0; lTicIndex < spectraTics; lTicIndex++)
                    {
                        // Integer percent: with 250 points, index 0 gives 0, index 100 gives 40
                        // (10100 / 250) and index 200 gives 80. The line is only refreshed every
                        // 100 points.
                        var percent = 100 * (lTicIndex + 1) / (spectraTics);
                        if (lTicIndex % 100 == 0)
                            TLogger.ReplaceLine(
                                string.Format(" - Processing Extaction of Spectra: {0,3:D}%    ", percent));

                        var xValue = lChromData.XData.ElementAt(lTicIndex);
                        // Start and end are the same X value, which asks for the single spectrum
                        // at that point. GetAwaiter().GetResult() blocks until the call finishes
                        // and rethrows its exception directly, and the outer catch turns that into
                        // error records.
                        var spectrum = service.ExtractSpectrumAsync(aInjectionId, chrom.Id, aLocation, xValue, xValue, timeUnit).GetAwaiter().GetResult();
                        if (spectrum == null)
                        {
                            // Times with no spectrum are dropped, and spectra and spectraTimes stay
                            // index-aligned because they are only added to together.
                            continue;
                        }
                        spectra.Add(spectrum);
                        spectraTimes.Add(xValue);
                    }
                    var spectraCount = spectra.Count;
                    // A channel with no spectra at all counts as a failure, so it is rolled back
                    // and recorded as ERROR rather than written with a zero count.
                    if (spectraCount == 0)
                    {
                        throw new Exception("Spectra not found!");
                    }
                    // Dropped points are only reported at debug level, and the channel is still
                    // written with the smaller count.
                    if (spectraCount != spectraTics)
                    {
                        TLogger.Debug(String.Format("Spectra count {0} != TIC size {1}",spectraCount, spectraTics));
                    }
                    aWriter.Write(aId);
                    TBase.WriteString(chrom.Description, aWriter);

                    // StartStore is followed directly by EndStore with nothing written in between,
                    // giving an empty block before the type character.
                    var lChannelDataBlock = new TDataBlock();
                    lChannelDataBlock.StartStore(aWriter);
                    lChannelDataBlock.EndStore(aWriter);

                    aWriter.Write('\u0004');

                    // The channel header takes its acquisition details from the first extracted
                    // spectrum only.
                    WriteMetadata(chrom, spectra[0], aWriter);

                    // This count is the number of kept spectra, and each of them gets exactly one
                    // entry in the loop below.
                    aWriter.Write(spectraCount);

                    TLogger.Interactive(" - Processing spectrum signals: ");

                    if (spectraCount > 0)
                    {
                        for (int lTicIndex = 0; lTicIndex < spectraCount; lTicIndex++)
                        {
                            var percent = 100 * (lTicIndex + 1) / (spectraCount);
                            if (lTicIndex % 100 == 0)
                                TLogger.ReplaceLine(string.Format(" - Processing spectrum signals: {0,3:D}%    ", percent));

                            var spectrum = spectra[lTicIndex];
                            var time = spectraTimes[lTicIndex];
                            // A thrown fetch error abandons the whole channel, while a null result
                            // is handled per spectrum below.
                            var signalData = service.GetSignalDataAsync(aInjectionId, spectrum.Id,  aLocation).GetAwaiter().GetResult();

                            // A missing signal is written as a bare 0 in place of the 1-based
                            // index, with no metadata, time or points after it.
                            if (signalData == null)
                            {
                                aWriter.Write(0);
                                continue;
                            }
                            // Indices run from 1 to spectraCount over the kept spectra, so they
                            // stay contiguous after drops while the time written next still
                            // carries the original X value.
                            aWriter.Write(lTicIndex + 1);
                            WriteMetadata(spectrum, signalData, aWriter);

                            aWriter.Write(time);

                            bool isEquidistant = signalData.IsEquidistant;
                            double origin = signalData.Origin;
                            double distance = signalData.Distance;
                            List<double> xValues = signalData.xValues;
                            List<double> yValues = signalData.yValues;
                            // X comes from the explicit values when present. Otherwise, for
                            // equidistant data, it is built from Origin and Distance: origin 100,
                            // distance 0.5 and three Y values give 100, 100.5 and 101. With no Y
                            // values the axis is empty.
                            if (signalData.xValues == null)
                            {
                                if (yValues?.Count > 0)
                                {
                                    if (isEquidistant)
                                    {
                                        // Equidistant value not contain X value, only origin(X:min) and distance, Number of Values
                                        // Calculate the X value using origin and distance
                                        xValues = new List<double> { origin };

                                        for (int i = 1; i < yValues.Count; i++)
                                        {
                                            xValues.Add(xValues.ElementAt(i - 1) + distance);
                                        }
                                    }
                                    else
                                    {
                                        xValues = signalData.xValues;
                                    }
                                }
                                else
                                {
                                    xValues = new List<double>(0);
                                }
                            }
                            else 
                            {
                                // Not equidistant value like
                                xValues = signalData.xValues;    
                            }

                            // The two arrays are sized from each list separately, and the point
                            // count written next is the X length.
                            var xValue = new double[xValues.Count];
                            var spectralValue = new double[yValues.Count];

                            aWriter.Write(xValue.Length);

                            if (xValue.Length >= 0)
                            {
                                // The copy is bounded by the Y count, so X needs at least as many
                                // entries as Y, or ElementAt throws into the catch.
                                for (int index = 0; index < yValues.Count; index++)
                                {
                                    xValue[index] = xValues.ElementAt(index);
                                    spectralValue[index] = yValues.ElementAt(index);
                                }

                                // Eight bytes per double. BlockCopy copies the raw in-memory
                                // bytes, so values land in the machine's byte order. The buffer is
                                // reused for Y, which therefore must hold at least as many values
                                // as X.
                                var dataBytes = new byte[xValue.Length * 8];
                                Buffer.BlockCopy(xValue, 0, dataBytes, 0, dataBytes.Length);
                                aWriter.Write(dataBytes);
                                Buffer.BlockCopy(spectralValue, 0, dataBytes, 0, dataBytes.Length);
                                aWriter.Write(dataBytes);
                            }
                        }
                    }

                    // The closing block ends the channel. Only after it are the rollback index and
                    // position advanced, so a failure anywhere earlier in this channel discards
                    // all of it.
                    var lEODataBlock = new TDataBlock();
                    lEODataBlock.StartStore(aWriter);
                    lEODataBlock.EndStore(aWriter);
                    lWrittenId = aId;
                    lWrittenPosition = aWriter.BaseStream.Position;
                }
            }
            catch (Exception anException)
            {
                TLogger.Error(anException.Message);
                // Flush pushes buffered bytes into the stream first, so SetLength cuts at the true
                // end of the last whole channel.
                aWriter.Flush();
                aWriter.BaseStream.SetLength(lWrittenPosition);
                // Example: entered with aId 2 and aChannelCount 5, channel 3 written whole and
                // channel 4 failing gives error records 4 and 5.
                for (aId = lWrittenId + 1; aId <= aChannelCount; aId++)
                {
                    // Each error record keeps a channel record's header layout: number, ERROR,
                    // empty data block, type character, an empty metadata list and a spectrum
                    // count of 0.
                    aWriter.Write(aId);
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
                return false;
            }

            return true;
        }

        /// <summary>
        /// Per-spectrum header: name, description and time come from the extracted spectrum, axis
        /// units from its signal data, then the acquisition settings. MsAcquisitionDetails must be
        /// non-null, and an exception here rolls back the whole channel.
        /// </summary>
        private static void WriteMetadata(
            OLExtractedSpectrum aSpectrum,
            OLSignalData aSignalData,
            BinaryWriter aWriter)
        {
            var lMetadataList = new List<TMetadata>();

            TBase.AddMetadata(ref lMetadataList, "Name", aSpectrum.Name, true);
            TBase.AddMetadata(ref lMetadataList, "Description", aSpectrum.Description, true);
            TBase.AddMetadata(ref lMetadataList, "Time", aSpectrum.Time, true);
            TBase.AddMetadata(ref lMetadataList, "TimeUnit", aSpectrum.TimeUnit, true);
            TBase.AddMetadata(ref lMetadataList, "XUnit", aSignalData.xUnit, true);
            TBase.AddMetadata(ref lMetadataList, "YUnit", aSignalData.yLabel, true);
            
            TBase.AddMetadata(ref lMetadataList, "MsSpectrumStorageMode", aSpectrum.MsAcquisitionDetails.SpectrumStorageMode, true);
            TBase.AddMetadata(ref lMetadataList, "CollisionEnergy", aSpectrum.MsAcquisitionDetails.CollisionEnergy, true);
            TBase.AddMetadata(ref lMetadataList, "FragmentorVoltage", aSpectrum.MsAcquisitionDetails.FragmentorVoltage, true);
            TBase.AddMetadata(ref lMetadataList, "IonizationMode", aSpectrum.MsAcquisitionDetails.IonizationMode, true);
            TBase.AddMetadata(ref lMetadataList, "IonPolarity", aSpectrum.MsAcquisitionDetails.IonPolarity, true);
            TBase.AddMetadata(ref lMetadataList, "MsScanType", aSpectrum.MsAcquisitionDetails.MsScanType, true);
            TBase.AddMetadata(ref lMetadataList, "MsLevels", aSpectrum.MsAcquisitionDetails.MsLevels, true);
            TBase.AddMetadata(ref lMetadataList, "QuadDetectorGain", aSpectrum.MsAcquisitionDetails.QuadDetectorGain, true);
            TBase.AddMetadata(ref lMetadataList, "QuadElectronMultiplierVoltage", aSpectrum.MsAcquisitionDetails.QuadElectronMultiplierVoltage, true);

            TBase.WriteMetadata(ref lMetadataList, aWriter);
            lMetadataList.Clear();
        }
        /// <summary>
        /// Channel header: four fixed fields, then the acquisition settings of the given spectrum
        /// when one is passed. A null spectrum writes only the four fields. Detector is non-null
        /// here because Process skips chromatograms without one.
        /// </summary>
        private static void WriteMetadata(
            OLChromatogram aChromatogram,
            OLExtractedSpectrum aSpectrum,
            BinaryWriter aWriter)
        {
            var lMetadataList = new List<TMetadata>();

            TBase.AddMetadata(ref lMetadataList, "TORNERO.Type", "Signal", false);
            TBase.AddMetadata(ref lMetadataList, "DetectorType", aChromatogram.Detector.DetectorTypeDto, false);
            TBase.AddMetadata(ref lMetadataList, "Description", aChromatogram.Description, false);
            TBase.AddMetadata(ref lMetadataList, "TypeOfSignal", aChromatogram.Detector.DetectorTypeDto, false);

            if (aSpectrum is null)
            {
                TBase.WriteMetadata(ref lMetadataList, aWriter);
                lMetadataList.Clear();
                return;
            }

            TBase.AddMetadata(ref lMetadataList, "MsSpectrumStorageMode", aSpectrum.MsAcquisitionDetails.SpectrumStorageMode, false);
            TBase.AddMetadata(ref lMetadataList, "CollisionEnergy", aSpectrum.MsAcquisitionDetails.CollisionEnergy, false);
            TBase.AddMetadata(ref lMetadataList, "FragmentorVoltage", aSpectrum.MsAcquisitionDetails.FragmentorVoltage, false);
            TBase.AddMetadata(ref lMetadataList, "IonizationMode", aSpectrum.MsAcquisitionDetails.IonizationMode, false);
            TBase.AddMetadata(ref lMetadataList, "IonPolarity", aSpectrum.MsAcquisitionDetails.IonPolarity, false);
            TBase.AddMetadata(ref lMetadataList, "MsScanType", aSpectrum.MsAcquisitionDetails.MsScanType, false);
            TBase.AddMetadata(ref lMetadataList, "MsLevels", aSpectrum.MsAcquisitionDetails.MsLevels, false);
            TBase.AddMetadata(ref lMetadataList, "QuadDetectorGain", aSpectrum.MsAcquisitionDetails.QuadDetectorGain, false);
            TBase.AddMetadata(ref lMetadataList, "QuadElectronMultiplierVoltage", aSpectrum.MsAcquisitionDetails.QuadElectronMultiplierVoltage, false);

            TBase.WriteMetadata(ref lMetadataList, aWriter);
            lMetadataList.Clear();
        }
    }
}
