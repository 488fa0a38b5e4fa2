using System;
using System.Runtime.InteropServices;
using Clearcore2.Data.DataAccess.SampleData;

namespace CaldeVel
{
    [ComVisible(true), Guid("4A855B8E-2DF7-4A5D-83D3-75643DC55BC5")]
    public interface ICEParam
    {
        /// <summary>
        /// The COM interface is read-only, while the class adds a setter that throws.
        /// </summary>
        float StartVal { get; }
    }

    /// <summary>
    /// Emulates the parameter being used to derive mass-dependent 
    /// collision energy values. (Collision Energy, formerly called StartVal)
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class CEParam : ICEParam
    {
        private MSExperiment _exp;
        private int _transitionIdx;

        public CEParam(MSExperiment exp, int transitionIdx)
        {
            _exp = exp;
            _transitionIdx = transitionIdx;
        }

        public float StartVal
        {
            get { return (float)((_exp.Details.MassRangeInfo[_transitionIdx] as MRMMassRange)?.CollisionEnergy ?? 0.0); }
            set { throw new NotImplementedException(); }
        }
    }

    /// <summary>
    /// Emulates the table that contains the parameter being used to set mass-dependent
    /// collision energies in MRM methods (MassDepParamTbl)
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class ParamTable : IParamTable
    {
        private MSExperiment _exp;
        private int _transitionIdx;

        public ParamTable(MSExperiment exp, int transitionIdx)
        {
            _exp = exp;
            _transitionIdx = transitionIdx;
        }

        public object FindParameter(string bstrName, out short sIdx)
        {
            // Any parameter name returns the same collision-energy parameter, with index 0.
            sIdx = 0;
            return new CEParam(_exp, _transitionIdx);
        }
    }
}
