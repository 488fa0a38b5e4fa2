/*
 * Wraps Clearcore2 XYData spectra behind ISpectrum, giving point access, step size and a centroid
 * flag. When the data is a MassSpectrum it also gives mass ranges, Q1/Q3 masses, collision energy
 * and parent m/z. WIFFFile.GetSpectrum and GetDADSpectrum fill a caller-created instance through
 * Assign. A mass spectrum is paired with an Experiment; a DAD spectrum is paired with null. The
 * mass-range members need both that Experiment and data whose exact type is MassSpectrum.
 */
using System;
using System.Runtime.InteropServices;
using Clearcore2.Data;

namespace CaldeVel
{
    /// <summary>
    /// Emulates the spectrum objects in ClearCore
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("3A0F02E9-82F2-3E0F-BE97-1FA7BC3FA547")]
    public class Spectrum : ISpectrum
    {
        private XYData _xyData;
        /// <summary>
        /// Null for DAD spectra and after the data-only constructor; mass-range members then report
        /// 0.
        /// </summary>
        private Experiment _exp;

        public Spectrum() { }

        public Spectrum(XYData xyData)
        {
            _xyData = xyData;
        }

        public void Assign(XYData xyData, Experiment exp)
        {
            _xyData = xyData;
            _exp = exp;
        }

        public int GetNumberOfDataPoints
        {
            get { return _xyData.NumDataPoints; }
            set { throw new NotImplementedException(); }
        }

        public string DataTitle
        {
            get { return _xyData.Info.GetDescription(true); }
            set { throw new NotImplementedException(); }
        }

        public int IsCentroided
        {
            // Continuum data reports 0, anything else 1.
            get { return (_xyData.ContinuumData)?0:1; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// pointNumber is 1-based, as in Chromatogram.
        /// </summary>
        public void GetDataPoint(int pointNumber, out double xValue, out double yValue)
        {
            xValue = _xyData.GetXValue(pointNumber - 1);
            yValue = _xyData.GetYValue(pointNumber - 1);
        }

        public double StepSize
        {
            get {
                var xValues = _xyData.GetCopyOfXValues();
                // Smallest gap between neighbouring X values: for 100.0, 100.5, 101.5 it returns
                // 0.5. With fewer than two points the loop never runs and Double.MaxValue is
                // returned.
                var minStep = Double.MaxValue;
                for(var i = 1; i < xValues.Length; i++)
                {
                    var step = xValues[i] - xValues[i-1];
                    if(step < minStep)
                        minStep = step;
                }
                return minStep;
            }
            set { throw new NotImplementedException(); }
        }

        public int GetNumberOfMassRanges
        {
            get {
                // Exact type comparison, so a subclass of MassSpectrum is not treated as a mass
                // spectrum here or in the members below.
                if(_xyData.GetType() == typeof(MassSpectrum) && _exp != null)
                {
                    return _exp.MassRangesCount;
                }
                else
                    return 0;
            }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Unlike GetDataPoint, pointNumber is a 0-based mass range index. An out-of-range index or
        /// a missing experiment leaves 0.0, while data that is not a mass spectrum throws.
        /// </summary>
        public void GetQ1Mass(int pointNumber, out double theMass)
        {
            theMass = 0.0;
            if(_xyData.GetType() == typeof(MassSpectrum))
            {
                if(_exp != null && pointNumber >= 0 && pointNumber < _exp.MassRangesCount)
                {
                    Transition massRange = (Transition)_exp.GetMassRange(pointNumber);
                    theMass = massRange.QstartMass;
                }
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        public void GetQ3Mass(int pointNumber, out double theMass)
        {
            theMass = 0.0;
            if(_xyData.GetType() == typeof(MassSpectrum))
            {
                if(_exp != null && pointNumber >= 0 && pointNumber < _exp.MassRangesCount)
                {
                    Transition massRange = (Transition)_exp.GetMassRange(pointNumber);
                    // The Q3 mass comes from Transition.QstepMass, which is non-zero only for MRM
                    // ranges.
                    theMass = massRange.QstepMass;
                }
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        public void CollisionEnergy(out double collisionEnergy)
        {
            // Stays 0.0 for data that is not a MassSpectrum, such as a DAD spectrum.
            collisionEnergy = 0.0;
            if(_xyData.GetType() == typeof(MassSpectrum))
            {
                MassSpectrum massSpec = (MassSpectrum)_xyData;
                collisionEnergy = massSpec.Info.CollisionEnergy;
            }
        }

        public void ParentMZ(int level, out double parentMZ)
        {
            // Stays 0.0 for other data; level is passed unchanged to GetParentMZ.
            parentMZ = 0.0;
            if(_xyData.GetType() == typeof(MassSpectrum))
            {
                MassSpectrum massSpec = (MassSpectrum)_xyData;
                parentMZ = massSpec.Info.GetParentMZ(level);
            }
        }
    }
}
