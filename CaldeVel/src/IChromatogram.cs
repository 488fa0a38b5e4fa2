/*
 * Declares the COM-visible chromatogram contract that Chromatogram implements. Counts, point data
 * and description text are read-only; only WiffFileName can also be set.
 */
using System;
using System.Runtime.InteropServices;
using Clearcore2.Data;

namespace CaldeVel
{
    /// <summary>
    /// Emulates the chromatogram objects in Clearcore
    /// </summary>
    [ComVisible(true), Guid("1D667CA1-CAE3-422E-A1B1-CDBF4B72A1CC")]
    public interface IChromatogram
    {
        int GetNumberOfDataPoints { get; }
        string WiffFileName { get; set; }
        string Description { get; }
        string FullDescription { get; }
        string YAxisUnits { get; }
        /// <summary>
        /// Chromatogram treats pointNumber as 1-based, so the first point is number 1.
        /// </summary>
        void GetDataPoint(int pointNumber, out double xValue, out double yValue);
        void GetData(out double[] xValues, out double[] yValues);
    }

}
