/*
 * Represents one mass range of an MSExperiment, chosen by index. It reads its masses and collision
 * energy table from the experiment on every access. Experiment.GetMassRange creates it, and
 * Spectrum.GetQ1Mass and GetQ3Mass read its masses.
 */
using System;
using System.Runtime.InteropServices;
using Clearcore2.Data.DataAccess.SampleData;

namespace CaldeVel
{
    /// <summary>
    /// Emulates the "transition" object in the wiff library,
    /// which represents a range of masses that will be swept
    /// at some stage of an experiment.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class Transition : ITransition
    {
        private MSExperiment _exp;
        private int _transitionIdx;

        public Transition(MSExperiment exp, int transitionIdx)
        {
            _exp = exp;
            _transitionIdx = transitionIdx;
        }

        public int MassDepParamCount
        {
            // Fixed at one: the table returned below holds only the collision energy parameter.
            get { return 1; }
            set { throw new NotImplementedException(); }
        }

        public object MassDepParamTbl
        {
            // A new ParamTable on each read, bound to the same experiment and index. Its
            // FindParameter returns that range's collision energy whatever name is asked for.
            get { return new ParamTable(_exp, _transitionIdx); }
            set { throw new NotImplementedException(); }
        }

        public double QstartMass
        {
            get {
                var massRange = _exp.Details.MassRangeInfo[_transitionIdx];
                // Exact type checks: SIM ranges give their single mass, MRM ranges their Q1 mass,
                // and any other range type gives 0.0.
                if(massRange.GetType() == typeof(SIMMassRange))
                {
                    return ((SIMMassRange)massRange).Mass;
                }
                else if(massRange.GetType() == typeof(MRMMassRange))
                {
                    return ((MRMMassRange)massRange).Q1Mass;
                }
                return 0.0;
            }
            set { throw new NotImplementedException(); }
        }

        public double QstepMass
        {
            get {
                var massRange = _exp.Details.MassRangeInfo[_transitionIdx];
                if(massRange.GetType() == typeof(MRMMassRange))
                {
                    return ((MRMMassRange)massRange).Q3Mass;
                }
                return 0.0;
            }
            set { throw new NotImplementedException(); }
        }
    }
}
