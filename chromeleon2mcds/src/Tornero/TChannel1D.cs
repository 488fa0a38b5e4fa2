/*
 * Writes a signal's chromatogram as two parallel double arrays copied from its data points,
 * preceded by a no-metadata marker; an empty signal yields zero-length arrays.
 */
using System.IO;
using Thermo.Chromeleon.Sdk.Interfaces.Data;
using Thermo.Chromeleon.Sdk.Interfaces.RawData;
using Thermo.Chromeleon.Sdk.Interfaces.RawData.Collections;

namespace chromeleon2mcds.Tornero {
    class TChannel1D {

        internal static void Process(ISignal aSignal, BinaryWriter aWriter) {
            // X and Y are split into separate arrays of Count elements so WriteBytes receives
            // whole vectors with an element size of 8 bytes.
            IDataPointList lPoints = aSignal.DataPoints;
            int lN = lPoints.Count;
            double[] lX = new double[lN];
            double[] lY = new double[lN];

            for (int i = 0; i < lN; i++) {
                IDataPoint lPoint = lPoints[i];
                lX[i] = lPoint.X;
                lY[i] = lPoint.Y;
            }
            TLogger.Debug(string.Format("... chromatogram: {0} points", lX.Length));

            // No metadata
            TBase.WriteNoMetadata(aWriter);

            // Write X and Y vectors
            TBase.WriteBytes(lX, lY, aWriter, sizeof(double));
        }
    }
}
