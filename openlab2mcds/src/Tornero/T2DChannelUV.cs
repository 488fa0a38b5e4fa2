using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace openlab2mcds.Tornero
{
    class T2DChannelUV
    {
        internal static bool Process(int aId, OLSpectraMatrix aSpectraMatrix, BinaryWriter aWriter, string aInjectionId, string aLocation)
        {
            aWriter.Write(aId);
            TBase.WriteString(aSpectraMatrix.Name, aWriter);

            TDataBlock dataBlockBegin = new TDataBlock();

            dataBlockBegin.StartStore(aWriter);
            dataBlockBegin.EndStore(aWriter);


            aWriter.Write('\u0004');

            WriteMetadata(aSpectraMatrix, aWriter);

            int spectraCount = aSpectraMatrix.Spectra.Count;

            aWriter.Write(spectraCount);

            TLogger.Info($" - Spectra size: {spectraCount}");

            TLogger.Interactive(" - Processing: ");

            // The service is fetched once and reused for every spectrum.
            TApiService svc = TOpenlabInstance.GetDAApiService();

            if (spectraCount > 0)
            {
                for (int iy = 0; iy < spectraCount; iy++)
                {
                    // Progress is shown only on every 100th spectrum; 250 spectra print 0%, 40%
                    // and 80%, and the line is cleared after the loop.
                    int percent = (100 * (iy + 1) / spectraCount);
                    if (iy % 100 == 0)
                    {
                        TLogger.ReplaceLine($" - Processing: {percent,3:D}%    ");
                    }

                    OLSpectrum spectrum = aSpectraMatrix.Spectra.ElementAt(iy);

                    // GetAwaiter().GetResult() blocks until the request finishes and rethrows its
                    // exception unwrapped, out of this method.
                    OLSpectrumData olSpectrumData = svc.GetSpectrumDataAsync(aInjectionId, aSpectraMatrix.Id, aLocation, spectrum.Time, spectrum.TimeUnit).GetAwaiter().GetResult();

                    aWriter.Write(iy + 1);
                    WriteMetadata(spectrum, olSpectrumData, aWriter);
                    aWriter.Write(spectrum.Time);

                    List<double> xs;

                    List<double> ys = olSpectrumData.yValues;

                    double originOfSpectrum = olSpectrumData.Origin;

                    int distance = olSpectrumData.Distance;

                    int size = ys != null ? ys.Count : 0;

                    if (size > 0)
                    {
                        // Equidistant X values are rebuilt from Origin plus whole-number Distance
                        // steps; origin 190, distance 2 and four Y values give 190, 192, 194, 196.
                        if (olSpectrumData.IsEquidistant)
                        {
                            xs = new List<double> { originOfSpectrum };
                            for (int i = 1; i < ys.Count; i++)
                            {
                                xs.Add(xs.ElementAt(i - 1) + distance);
                            }
                        }
                        else
                        {
                            // The copy loop below reads one X per Y, so these X values must be at
                            // least as many as the Y values.
                            xs = olSpectrumData.xValues;
                        }

                    }
                    else
                    {
                        xs = new List<double>(0);
                    }

                    // A missing or empty Y list gives a zero point count and no arrays.
                    if (size <= 0)
                    {
                        aWriter.Write(0);
                        continue;
                    }

                    double[] xVals = new double[xs.Count];
                    double[] yVals = new double[ys.Count];

                    // The count written is the X length, and the buffer below is sized from it for
                    // both arrays, so X and Y must match in length.
                    aWriter.Write(xVals.Length);

                    for (int ix = 0; ix < ys.Count; ix++)
                    {
                        xVals[ix] = xs.ElementAt(ix);
                        yVals[ix] = ys.ElementAt(ix);
                    }

                    // Eight bytes per double, copied as in-memory bytes; the same buffer is
                    // refilled with Y after X is written.
                    byte[] buffer = new byte[xVals.Length * 8];

                    Buffer.BlockCopy(xVals, 0, buffer, 0, buffer.Length);
                    aWriter.Write(buffer);

                    Buffer.BlockCopy(yVals, 0, buffer, 0, buffer.Length);
                    aWriter.Write(buffer);
                }

                TLogger.ReplaceLine($"                                  ");
                TLogger.ReplaceLine($"");
            }

            TDataBlock dataBlockEnd = new TDataBlock();

            dataBlockEnd.StartStore(aWriter);
            dataBlockEnd.EndStore(aWriter);

            return true;
        }

        /// <summary>
        /// Per-spectrum entries use the flag true; the X unit fills both XAxis keys and the Y label
        /// both YAxis keys.
        /// </summary>
        private static void WriteMetadata(OLSpectrum aSpectrum, OLSpectrumData aSpectrumData, BinaryWriter aWriter)
        {
            var metaData = new List<TMetadata>();

            TBase.AddMetadata(ref metaData, "Time", aSpectrum.Time, true);
            TBase.AddMetadata(ref metaData, "TimeUnit", aSpectrum.TimeUnit, true);
            TBase.AddMetadata(ref metaData, "XAxis.Label", aSpectrumData.xUnit, true);
            TBase.AddMetadata(ref metaData, "XAxis.Unit", aSpectrumData.xUnit, true);
            TBase.AddMetadata(ref metaData, "YAxis.Label", aSpectrumData.yLabel, true);
            TBase.AddMetadata(ref metaData, "YAxis.Unit", aSpectrumData.yLabel, true);

            TBase.WriteMetadata(ref metaData, aWriter);
            metaData.Clear();
        }

        /// <summary>
        /// Channel-level metadata for a UV matrix. Every Detector entry uses null-conditional
        /// access, so a matrix with no detector leaves them out.
        /// </summary>
        private static void WriteMetadata(OLSpectraMatrix aSpectraMatrix, BinaryWriter aWriter)
        {
            var metaData = new List<TMetadata>();

            TBase.AddMetadata(ref metaData, "TORNERO.Type", "Signal", false);
            TBase.AddMetadata(ref metaData, "Description", aSpectraMatrix.Description, false);
            TBase.AddMetadata(ref metaData, "Detector.Name", aSpectraMatrix.Detector?.Name, false);
            TBase.AddMetadata(ref metaData, "Detector.ChannelName", aSpectraMatrix.Detector?.ChannelName, false);
            TBase.AddMetadata(ref metaData, "Detector.Type", aSpectraMatrix.Detector?.DetectorTypeDto, false);
            TBase.AddMetadata(ref metaData, "Detector.SerialNumber", aSpectraMatrix.Detector?.InstrumentModuleDto?.SerialNumber, false);

            TBase.WriteMetadata(ref metaData, aWriter);
            metaData.Clear();
        }
    }
}
