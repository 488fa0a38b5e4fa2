// Stand-in for the Clearcore2 WIFF reader (data part): x/y data such as chromatograms and spectra.
using System;

namespace Clearcore2.Data
{
    /// <summary>
    /// Describes a set of x/y data: a short and a full description and the units of the y values.
    /// </summary>
    public class XYDataInfo
    {
        private string _description;
        private string _fullDescription;

        public XYDataInfo(string description, string fullDescription, string yUnits)
        {
            _description = description;
            _fullDescription = fullDescription;
            YUnits = yUnits;
        }

        public string YUnits { get; private set; }

        public string GetDescription(bool full)
        {
            return full ? _fullDescription : _description;
        }
    }

    /// <summary>
    /// Describes a mass spectrum: the retention time (minutes) of its first scan, the collision
    /// energy and the parent m/z values of its experiment.
    /// </summary>
    public class MassSpectrumInfo : XYDataInfo
    {
        private double[] _parentMZ;

        public MassSpectrumInfo(string description, string fullDescription, double startRT, double collisionEnergy, double[] parentMZ)
            : base(description, fullDescription, "cps")
        {
            StartRT = startRT;
            CollisionEnergy = collisionEnergy;
            _parentMZ = parentMZ ?? new double[0];
        }

        public double StartRT { get; private set; }

        public double CollisionEnergy { get; private set; }

        /// <summary>
        /// Level 1 is the first parent; a level the experiment does not have gives 0.
        /// </summary>
        public double GetParentMZ(int level)
        {
            return (level >= 1 && level <= _parentMZ.Length) ? _parentMZ[level - 1] : 0.0;
        }
    }

    /// <summary>
    /// X/y data with zero-based point indexes.
    /// </summary>
    public class XYData
    {
        private double[] _x;
        private double[] _y;

        public XYData(double[] x, double[] y, XYDataInfo info, bool continuumData)
        {
            SetValues(x, y);
            Info = info;
            ContinuumData = continuumData;
        }

        internal void SetValues(double[] x, double[] y)
        {
            if(x.Length != y.Length)
                throw new ArgumentException("x and y values differ in count");
            _x = x;
            _y = y;
        }

        public XYDataInfo Info { get; private set; }

        public bool ContinuumData { get; private set; }

        public int NumDataPoints
        {
            get { return _x.Length; }
        }

        public double GetXValue(int index)
        {
            return _x[index];
        }

        public double GetYValue(int index)
        {
            return _y[index];
        }

        public double[] GetActualXValues()
        {
            return _x;
        }

        public double[] GetActualYValues()
        {
            return _y;
        }

        public double[] GetCopyOfXValues()
        {
            return (double[])_x.Clone();
        }
    }

    /// <summary>
    /// A mass spectrum: m/z values and their intensities.
    /// </summary>
    public class MassSpectrum : XYData
    {
        public MassSpectrum(double[] x, double[] y, MassSpectrumInfo info, bool continuumData)
            : base(x, y, info, continuumData) { }

        public new MassSpectrumInfo Info
        {
            get { return (MassSpectrumInfo)base.Info; }
        }
    }
}
