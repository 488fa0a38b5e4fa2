/*
 * Adapts a Clearcore2 MSExperiment to IExperiment. It turns the experiment's type and name into a
 * numeric scan type code, its polarity into 1 or 0, and its mass ranges into Transition objects.
 * WIFFFile creates one for each period-relative experiment lookup. Each property reads the wrapped
 * experiment's details on every access, so nothing is cached.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Clearcore2.Data.DataAccess.SampleData;

namespace CaldeVel
{
    /// <summary>
    /// Emulates an experiment from the wiff library.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class Experiment : IExperiment
    {
        private MSExperiment _exp;

        public Experiment(MSExperiment exp)
        {
            _exp = exp;
        }

        public short ScanType
        {
            get
            {
                // Fallback code returned when neither the experiment type nor the name matches any
                // case below.
                short scanType = 18;

                var expType = _exp.Details.ExperimentType;
                // The Precursor experiment type wins over the name: it returns 7 before the name
                // is checked.
                if(expType == ExperimentType.Precursor)
                {
                    scanType = 7;
                    return scanType;
                }

                var expName = _exp.Details.ExperimentName;
                switch(expName)
                {
                    // For Q1 and Q3 the name picks the pair and the type picks within it: Q1 with
                    // Neutral_Loss gives 1, plain Q1 gives 0.
                    case "Q1":
                        if(expType == ExperimentType.Neutral_Gain || expType == ExperimentType.Neutral_Loss)
                            scanType = 1;
                        else
                            scanType = 0;
                        break;
                    case "Q3":
                        if(expType == ExperimentType.Neutral_Gain || expType == ExperimentType.Neutral_Loss)
                            scanType = 3;
                        else
                            scanType = 2;
                        break;
                    case "MRM":
                        scanType = 4;
                        break;
                    case "Precursor":
                        scanType = 5;
                        break;
                    case "TOF PI":
                    case "PI":
                        scanType = 6;
                        break;
                    case "TOF MS":
                        scanType = 8;
                        break;
                    case "TOF MS2":
                        scanType = 9;
                        break;
                    default:
                        // Names the switch does not list are matched here. Only TOF Precursor is a
                        // prefix test, so "TOF Precursor Ion" gives 10. The others need an exact
                        // match, and any other name keeps 18.
                        if(expName.StartsWith("TOF Precursor"))
                            scanType = 10;
                        else if(expName=="EPI")
                            scanType = 11;
                        else if(expName == "ER")
                            scanType = 12;
                        else if(expName == "MS3")
                            scanType = 13;
                        else if(expName == "TDF")
                            scanType = 14;
                        else if(expName == "EMC")
                            scanType = 15;
                        else if(expName == "EMS")
                            scanType = 16;
                        break;
                }

                return scanType;
            }
            set { throw new NotImplementedException(); }
        }

        public int Polarity
        {
            get
            {
                // Only Positive maps to 1; any other polarity value gives 0.
                return (_exp.Details.Polarity == MSExperimentInfo.PolarityEnum.Positive) ? 1 : 0;
            }
            set { throw new NotImplementedException(); }
        }

        public int MassRangesCount
        {
            get { return _exp.Details.MassRangeInfo.Length; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// massIdx is a 0-based index into MassRangeInfo. It is not checked here, only when the
        /// returned Transition reads a mass.
        /// </summary>
        public object GetMassRange(int massIdx)
        {
            return new CaldeVel.Transition(_exp, massIdx);
        }
    }
}
