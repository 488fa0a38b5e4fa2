/*
 * Writes one UV spectra matrix as a channel record into the shared binary stream, using the same
 * layout as the MS exporter. The record holds the id, name, a begin marker, a marker character,
 * matrix metadata and the spectra count. Then, for each spectrum, it writes a 1-based number,
 * metadata, time, point count and the X then Y doubles, and it closes with an end marker. There is
 * no exception handling here, so any failure propagates to the caller and the returned value is
 * always true.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Agilent.OpenLab.DataAnalysis.Api;

namespace openlab2mcds.Tornero
{
    /// <summary>
    /// Export UV channel
    /// </summary>
    internal class T2DChannelUV
    {

        /// <summary>
        /// Process UV channel
        /// </summary>
        /// <param name="aId">Channel ID</param>
        /// <param name="aSpectraMatrix">Spectra</param>
        /// <param name="aWriter">Write stream</param>
        /// <returns>Success</returns>
        internal static bool Process(int aId, ISpectraMatrix aSpectraMatrix, BinaryWriter aWriter)
        {
            // Store header
            aWriter.Write(aId);
            // The channel name is the matrix name, written through TBase like the MS channel name.
            TBase.WriteString(aSpectraMatrix.Name, aWriter);

            // Data block begin
            TDataBlock dataBlockBegin = new TDataBlock();
            dataBlockBegin.StartStore(aWriter);
            dataBlockBegin.EndStore(aWriter);

            // MetaData
            aWriter.Write('\u0004');
            // Matrix-level metadata; the per-spectrum overload is used inside the loop.
            WriteMetadata(aSpectraMatrix, aWriter);

            // Write spectre size
            int spectraCount = aSpectraMatrix.Spectra.Count;
            // Written before the spectra so a reader knows how many follow.
            aWriter.Write(spectraCount);
            TLogger.Info($" - Spectra size: {spectraCount}");
            TLogger.Interactive(" - Processing: ");

            // Write spectre
            if (spectraCount > 0)
            {
                // Write spectre
                for (int i = 0; i < spectraCount; i++)
                {
                    // Integer percentage; with 4 spectra the steps are 25, 50, 75 and 100.
                    int percent = 100 * (i + 1) / spectraCount;
                    TLogger.ReplaceLine($" - Processing: {percent,3:D}%    ");

                    // The spectrum and its data are fetched once per iteration and reused for both
                    // the metadata and the points.
                    var spectrum = aSpectraMatrix.Spectra.ElementAt(i);
                    var spectrumData = spectrum.GetData();
                    aWriter.Write(i + 1);
                    WriteMetadata(spectrum, spectrumData, aWriter);

                    aWriter.Write(spectrum.Time);
                    // A spectrum without points gets count 0 and no arrays.
                    if (spectrumData.DataPoints.Count <= 0)
                        aWriter.Write(0);
                    else
                    {
                        // The points are copied into two double arrays so they can be written as
                        // two contiguous blocks. For example, 3 points give a 4-byte count, then
                        // 24 bytes of X, then 24 bytes of Y.
                        var X = new double[spectrumData.DataPoints.Count];
                        var Y = new double[spectrumData.DataPoints.Count];
                        aWriter.Write(X.Length);
                        if (X.Length >= 0)
                        {
                            for (int index = 0; index < spectrumData.DataPoints.Count; index++)
                            {
                                X[index] = spectrumData.DataPoints.ElementAt(index).X;
                                Y[index] = spectrumData.DataPoints.ElementAt(index).Y;
                            }
                            // One buffer sized from X serves both arrays because X and Y have the
                            // same length here.
                            var buffer = new byte[X.Length * sizeof(double)];
                            Buffer.BlockCopy(X, 0, buffer, 0, buffer.Length);
                            aWriter.Write(buffer);
                            Buffer.BlockCopy(Y, 0, buffer, 0, buffer.Length);
                            aWriter.Write(buffer);
                        }
                    }


                }
                // end line don't mind.
                TLogger.ReplaceLine($"                                  ");
                TLogger.ReplaceLine($"");
            }

            // End block data
            TDataBlock dataBlockEnd = new TDataBlock();
            dataBlockEnd.StartStore(aWriter);
            dataBlockEnd.EndStore(aWriter);


            // Reached only when every write succeeded.
            return true;
        }

        /// <summary>
        /// Write signal metadata to stream
        /// </summary>
        /// <param name="aSpectrum">Spectrum</param>
        /// <param name="aSpectrumData">Spectrum data</param>
        /// <param name="aWriter">Stream writer</param>
        private static void WriteMetadata(ISpectrum aSpectrum, ISpectrumData aSpectrumData, BinaryWriter aWriter)
        {
            List<TMetadata> metadataList = new List<TMetadata>();

            // Per-spectrum keys, passed with the same extra true argument as the MS per-spectrum
            // metadata.
            TBase.AddMetadata(ref metadataList, "Time", aSpectrum.Time, true);
            TBase.AddMetadata(ref metadataList, "TimeUnit", aSpectrum.TimeUnit, true);

            TBase.AddMetadata(ref metadataList, "XAxis.Label", aSpectrumData.XAxis.Label, true);
            TBase.AddMetadata(ref metadataList, "XAxis.Unit", aSpectrumData.XAxis.Unit, true);

            TBase.AddMetadata(ref metadataList, "YAxis.Label", aSpectrumData.YAxis.Label, true);
            TBase.AddMetadata(ref metadataList, "YAxis.Unit", aSpectrumData.YAxis.Unit, true);

            TBase.WriteMetadata(ref metadataList, aWriter);
            metadataList.Clear();
        }

        /// <summary>
        /// Write spectra matrix metadata to stream
        /// </summary>
        /// <param name="aSpectraMatrix">Spectra</param>
        /// <param name="aWriter">Stream writer</param>
        private static void WriteMetadata(ISpectraMatrix aSpectraMatrix, BinaryWriter aWriter)
        {
            List<TMetadata> metadataList = new List<TMetadata>();

            // Matrix-level keys, with the same type tag the MS exporter uses for its channels.
            TBase.AddMetadata(ref metadataList, "TORNERO.Type", "Signal");
            TBase.AddMetadata(ref metadataList, "Description", aSpectraMatrix.Description);
            // If Detector is null, ?. turns each detector value into null instead of throwing.
            TBase.AddMetadata(ref metadataList, "Detector.Name", aSpectraMatrix.Detector?.Name);
            TBase.AddMetadata(ref metadataList, "Detector.ChannelName", aSpectraMatrix.Detector?.ChannelName);
            TBase.AddMetadata(ref metadataList, "Detector.Type", aSpectraMatrix.Detector?.Type.ToString());
            // The cast keeps a null Detector null. A non-null detector that does not implement
            // IInstrumentModule throws InvalidCastException.
            TBase.AddMetadata(ref metadataList, "Detector.SerialNumber", ((IInstrumentModule)aSpectraMatrix.Detector)?.SerialNumber);

            TBase.WriteMetadata(ref metadataList, aWriter);
            metadataList.Clear();
        }
    }
}
