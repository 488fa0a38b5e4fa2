/*
 * Wraps a Clearcore2 XYData chromatogram behind the COM-visible IChromatogram interface. It
 * exposes the point count, single points by 1-based number, whole X and Y arrays, and description
 * text. The wrapped data comes from the constructor or, later, from Assign. WIFFFile's TIC, BPC
 * and ADC methods call Assign on an instance the caller created. Every data member reads through
 * the wrapped object, so it must be set before use.
 */
using System;
using System.Runtime.InteropServices;
using Clearcore2.Data;

namespace CaldeVel
{
    /// <summary>
    /// Emulates the chromatogram objects in Clearcore
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("12A1D929-3DC1-3E6A-946A-1795DB3484B5")]
    public class Chromatogram : IChromatogram
    {
        /// <summary>
        /// Null after the parameterless constructor until Assign runs; each Assign replaces it.
        /// </summary>
        private XYData _chrom;
        private string _wiffFileName;

        public Chromatogram() { }

        public Chromatogram(XYData chrom)
        {
            _chrom = chrom;
        }

        public void Assign(XYData chrom)
        {
            _chrom = chrom;
        }

        public int GetNumberOfDataPoints
        {
            get { return _chrom.NumDataPoints; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// pointNumber is 1-based: point 1 reads index 0 of the wrapped data.
        /// </summary>
        public void GetDataPoint(int pointNumber, out double xValue, out double yValue)
        {
            xValue = _chrom.GetXValue(pointNumber - 1);
            yValue = _chrom.GetYValue(pointNumber - 1);
        }

        public void GetData(out double[] xValues, out double[] yValues)
        {
            xValues = _chrom.GetActualXValues();
            yValues = _chrom.GetActualYValues();
        }

        public string WiffFileName
        {
            get { return _wiffFileName; }
            set { _wiffFileName = value; }
        }

        public string Description
        {
            get { return _chrom.Info.GetDescription(false); }
            set { throw new NotImplementedException(); }
        }

        public string FullDescription
        {
            get { return _chrom.Info.GetDescription(true); }
            set { throw new NotImplementedException(); }
        }

        public string YAxisUnits
        {
            get { return _chrom.Info.YUnits; }
            set { throw new NotImplementedException(); }
        }
    }
}
