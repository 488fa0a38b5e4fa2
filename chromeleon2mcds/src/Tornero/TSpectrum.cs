/*
 * Writes single spectra into a channel's spectrum list. Each of the two Process overloads writes
 * the id and a metadata list, then WriteData adds the retention time and the X and Y vectors. Each
 * spectrum record therefore reads id, metadata, retention time, data. The ISpectrum overload
 * serves spectral fields and the IMassSpectrum overload serves mass data, each with its own
 * metadata keys.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using Thermo.Chromeleon.Sdk.Interfaces.Data;
using Thermo.Chromeleon.Sdk.Interfaces.RawData;

namespace chromeleon2mcds.Tornero {
    class TSpectrum {
        internal static void Process(int aId, ISpectrum aSpec, BinaryWriter aWriter) {
            TTiming lMethodTiming = new TTiming("Spectrum");

            TLogger.Trace(string.Format("... Spectrum ({0})", aId));

            // Ids are one-based
            aWriter.Write(aId);

            // Metadata
            List<TMetadata> lMetadata = new List<TMetadata>();
            // Keys are plain names here, except the additional metadata, which goes under the MD
            // prefix, and the axes, which go under ScanAxis and SignalAxis.
            TBase.AddMetadata(ref lMetadata, "IntegrationTime", aSpec.IntegrationTime, true);
            TBase.AddMetadata(ref lMetadata, "ReferenceBandwidth", aSpec.ReferenceBandwidth, true);
            TBase.AddMetadata(ref lMetadata, "Comment", aSpec.Comment, true);
            TBase.AddMetadata(ref lMetadata, "ReferenceScanAxisValue", aSpec.ReferenceScanAxisValue, true);
            TBase.GetStructuredSpectrumMetadata("MD", aSpec.AdditionalMetadata, ref lMetadata, true);

            // Axes
            TBase.GetMetadataFromAxis("ScanAxis", aSpec.ScanAxis, ref lMetadata, true);
            TBase.GetMetadataFromAxis("SignalAxis", aSpec.SignalAxis, ref lMetadata, true);

            // Write metadata
            TBase.WriteMetadata(ref lMetadata, aWriter);
            lMetadata.Clear();

            // Retention time is read before the points and written by WriteData ahead of the
            // vectors.
            double lRT = aSpec.RetentionTime;
            int lPoints = aSpec.Count;
            // Arrays are sized from Count before the loop, which enumerates the spectrum itself
            // and fills them from index 0 upward.
            double[] lX = new double[lPoints];
            double[] lY = new double[lPoints];

            int i = 0;
            foreach (IDataPoint lPoint in aSpec) {
                lX[i] = lPoint.X;
                lY[i] = lPoint.Y;
                ++i;
            }
            WriteData(aId, lRT, ref lX, ref lY, aWriter);

            lMethodTiming.StopAndLog();
        }

        /// <summary>
        /// Unlike the ISpectrum overload, this one writes only mass-specific keys and takes no
        /// timing measurement.
        /// </summary>
        internal static void Process(int aId, IMassSpectrum aSpec, BinaryWriter aWriter) {
            TLogger.Trace("... MS Spectrum");

            // Ids are one-based
            aWriter.Write(aId);

            // Metadata - exclusive to MS data
            List<TMetadata> lMetadata = new List<TMetadata>();
            TBase.AddMetadata(ref lMetadata, "BasePeakIntensity", aSpec.BasePeakIntensity, true);
            TBase.AddMetadata(ref lMetadata, "BasePeakMass", aSpec.BasePeakMass, true);
            TBase.AddMetadata(ref lMetadata, "Filter", aSpec.Filter, true);
            TBase.AddMetadata(ref lMetadata, "IsCentroid", TBase.GetByteBool(aSpec.IsCentroid), true);
            TBase.AddMetadata(ref lMetadata, "ScanNumber", aSpec.ScanNumber, true);

            // Write metadata
            TBase.WriteMetadata(ref lMetadata, aWriter);
            lMetadata.Clear();

            double lRT = aSpec.RetentionTime;
            int lPoints = aSpec.DataPoints.Count;
            double[] lX = new double[lPoints];
            double[] lY = new double[lPoints];

            int i = 0;
            // Points come from the DataPoints collection here, not from enumerating the spectrum.
            foreach (IDataPoint lPoint in aSpec.DataPoints) {
                lX[i] = lPoint.X;
                lY[i] = lPoint.Y;
                ++i;
            }
            WriteData(aId, lRT, ref lX, ref lY, aWriter);
        }

        /// <summary>
        ///     Byte 0..3     [32-Bit-Integer]  -  Spectrum index (!)
        /// 
        /// From UniversalTarget version 3:
        ///     Byte 4..11    [64-Bit-Double]   -  Retention time in Minutes
        ///     Byte 18..23   [R06]             -  Metadata
        ///     Byte 24..31   [32-Bit-Integer]  -  Size of datapoints chunk
        ///     Byte 28.. N   [DataPoints]      -  Datapoints chunk with X and Y vectors
        ///     
        /// </summary>
        /// <param name="aId"></param>
        /// <param name="aRt"></param>
        /// <param name="aX"></param>
        /// <param name="aY"></param>
        /// <param name="aWriter"></param>
        static void WriteData(int aId, double aRt, ref double[] aX, ref double[] aY, BinaryWriter aWriter) {
            // WriteData writes no id or metadata itself, because the caller has already written
            // both. It adds only the retention time as an 8-byte double and then the two vectors.
            TLogger.Trace(string.Format(" @RT={0}, {1} points", aRt, aX.Length));

            // RT
            aWriter.Write(aRt);

            // X and Y data blocks
            TBase.WriteBytes(aX, aY, aWriter, sizeof(double));
        }
    }
}
