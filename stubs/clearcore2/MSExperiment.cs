// Stand-in for the Clearcore2 WIFF reader (mass spectrometer part): experiments, their scans and the chromatograms and
// spectra computed from those scans.
//
// An experiment in the stand-in WIFF file (see SampleData.cs) is JSON:
//   { "Details": { "ExperimentType": "MS|Product|Precursor|Neutral_Gain|Neutral_Loss|MRM|SIM", "ExperimentName",
//                  "Polarity": "Positive|Negative", "SourceType", "CollisionEnergy", "ParentMZ": [ ... ],
//                  "MassRangeInfo": [ { "Kind": "Full", "StartMass", "EndMass" } | { "Kind": "SIM", "Mass" }
//                                   | { "Kind": "MRM", "Q1Mass", "Q3Mass", "CollisionEnergy" } ] },
//     "ContinuumData": true (profile) | false (centroid),
//     "Scans": [ { "RT": minutes, "X": [ m/z ... ], "Y": [ intensity ... ] } ] }
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Clearcore2.Data.DataAccess.SampleData
{
    /// <summary>
    /// The kinds of MS experiment.
    /// </summary>
    public enum ExperimentType
    {
        MS, Product, Precursor, Neutral_Gain, Neutral_Loss, MRM, SIM
    }

    /// <summary>
    /// A range of masses swept in an experiment.
    /// </summary>
    public class MassRange { }

    /// <summary>
    /// A full-scan range from a start to an end mass.
    /// </summary>
    public class FullScanMassRange : MassRange
    {
        public double StartMass { get; set; }
        public double EndMass { get; set; }
    }

    /// <summary>
    /// A single monitored mass.
    /// </summary>
    public class SIMMassRange : MassRange
    {
        public double Mass { get; set; }
    }

    /// <summary>
    /// An MRM transition: precursor (Q1) and fragment (Q3) mass, and its collision energy.
    /// </summary>
    public class MRMMassRange : MassRange
    {
        public double Q1Mass { get; set; }
        public double Q3Mass { get; set; }
        public double CollisionEnergy { get; set; }
    }

    /// <summary>
    /// Reads a mass range of the kind its "Kind" names.
    /// </summary>
    internal class TMassRangeConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(MassRange);
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var json = JObject.Load(reader);
            MassRange range;
            switch((string)json["Kind"])
            {
                case "Full": range = new FullScanMassRange(); break;
                case "SIM": range = new SIMMassRange(); break;
                case "MRM": range = new MRMMassRange(); break;
                default: throw new InvalidDataException("Unknown mass range kind: " + json["Kind"]);
            }
            serializer.Populate(json.CreateReader(), range);
            return range;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The settings of an experiment, and its number of scans.
    /// </summary>
    public class MSExperimentInfo
    {
        public enum PolarityEnum { Positive, Negative }

        public ExperimentType ExperimentType { get; set; }
        public string ExperimentName { get; set; }
        public PolarityEnum Polarity { get; set; }
        public string SourceType { get; set; }
        public double CollisionEnergy { get; set; }
        public double[] ParentMZ { get; set; }

        [JsonProperty(ItemConverterType = typeof(TMassRangeConverter))]
        public MassRange[] MassRangeInfo { get; set; } = new MassRange[0];

        public int NumberOfScans { get; internal set; }
    }

    /// <summary>
    /// One scan: its retention time (minutes) and its m/z and intensity values.
    /// </summary>
    public class TScan
    {
        public double RT { get; set; }
        public double[] X { get; set; }
        public double[] Y { get; set; }
    }

    /// <summary>
    /// A total ion chromatogram: summed intensity by retention time (minutes).
    /// </summary>
    public class TotalIonChromatogram : XYData
    {
        public TotalIonChromatogram(double[] x, double[] y, XYDataInfo info) : base(x, y, info, true) { }
    }

    /// <summary>
    /// A base peak chromatogram: the highest intensity of each scan by retention time (minutes).
    /// </summary>
    public class BasePeakChromatogram : XYData
    {
        public BasePeakChromatogram(double[] x, double[] y, XYDataInfo info) : base(x, y, info, true) { }
    }

    /// <summary>
    /// Which points count for a base peak: at least the minimum intensity and, when given, within
    /// the m/z range and the intensity range ({ low, high }).
    /// </summary>
    public class BasePeakChromatogramSettings
    {
        private double _minIntensity;
        private double[] _massRange;
        private double[] _intensityRange;

        public BasePeakChromatogramSettings(double minIntensity, double[] massRange, double[] intensityRange)
        {
            _minIntensity = minIntensity;
            _massRange = massRange;
            _intensityRange = intensityRange;
        }

        internal bool Counts(double mz, double intensity)
        {
            return intensity >= _minIntensity
                && (_massRange == null || (mz >= _massRange[0] && mz <= _massRange[1]))
                && (_intensityRange == null || (intensity >= _intensityRange[0] && intensity <= _intensityRange[1]));
        }
    }

    /// <summary>
    /// One MS experiment of a sample; zero-based scan indexes.
    /// </summary>
    public class MSExperiment
    {
        public MSExperimentInfo Details { get; set; } = new MSExperimentInfo();

        public bool ContinuumData { get; set; }

        public List<TScan> Scans { get; set; } = new List<TScan>();

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            Details.NumberOfScans = Scans.Count;
        }

        private string Title
        {
            get { return (Details.Polarity == MSExperimentInfo.PolarityEnum.Positive ? "+" : "-") + Details.ExperimentName; }
        }

        private MassSpectrumInfo SpectrumInfo(double startRT)
        {
            var description = String.Format("{0} ({1:0.###} min)", Title, startRT);
            return new MassSpectrumInfo(description, String.Format("{0} {1}", description, Details.SourceType), startRT,
                Details.CollisionEnergy, Details.ParentMZ);
        }

        private XYDataInfo ChromatogramInfo(string kind)
        {
            var description = kind + " of " + Title;
            return new XYDataInfo(description, String.Format("{0} {1} ({2} scans)", description, Details.SourceType, Scans.Count), "cps");
        }

        public MassSpectrumInfo GetMassSpectrumInfo(int index)
        {
            return SpectrumInfo(Scans[index].RT);
        }

        /// <summary>
        /// Sums the scans from startRT to endRT (minutes) by m/z; when no scan lies in the range,
        /// the scan nearest to startRT is taken.
        /// </summary>
        public MassSpectrum GetMassSpectrum(double startRT, double endRT)
        {
            var scans = Scans.Where(s => s.RT >= startRT && s.RT <= endRT).ToList();
            if(scans.Count == 0)
                scans.Add(Scans.OrderBy(s => Math.Abs(s.RT - startRT)).First());
            var sum = new SortedDictionary<double, double>();
            foreach(var scan in scans)
            {
                for(var i = 0; i < scan.X.Length; i++)
                {
                    sum.TryGetValue(scan.X[i], out var y);
                    sum[scan.X[i]] = y + scan.Y[i];
                }
            }
            return new MassSpectrum(sum.Keys.ToArray(), sum.Values.ToArray(), SpectrumInfo(scans[0].RT), ContinuumData);
        }

        /// <summary>
        /// Puts up to count zero-intensity points on each side of every non-zero point, one
        /// spectrum step apart (the smallest m/z gap), where no point lies yet.
        /// </summary>
        public void AddZeros(MassSpectrum spectrum, int count)
        {
            var x = spectrum.GetActualXValues();
            var y = spectrum.GetActualYValues();
            if(x.Length < 2)
                return;
            var step = Enumerable.Range(1, x.Length - 1).Min(i => x[i] - x[i - 1]);
            var points = new SortedDictionary<double, double>();
            for(var i = 0; i < x.Length; i++)
                points[x[i]] = y[i];
            for(var i = 0; i < x.Length; i++)
            {
                if(y[i] == 0.0)
                    continue;
                foreach(var side in new[] { -1, 1 })
                {
                    for(var k = 1; k <= count; k++)
                    {
                        var z = x[i] + side * k * step;
                        if(points.Keys.Any(p => Math.Abs(p - z) < step / 2))
                            break;
                        points[z] = 0.0;
                    }
                }
            }
            spectrum.SetValues(points.Keys.ToArray(), points.Values.ToArray());
        }

        public TotalIonChromatogram GetTotalIonChromatogram()
        {
            return new TotalIonChromatogram(Scans.Select(s => s.RT).ToArray(), Scans.Select(s => s.Y.Sum()).ToArray(), ChromatogramInfo("TIC"));
        }

        public BasePeakChromatogram GetBasePeakChromatogram(BasePeakChromatogramSettings settings)
        {
            var y = Scans.Select(s => Enumerable.Range(0, s.X.Length).Where(i => settings.Counts(s.X[i], s.Y[i]))
                .Select(i => s.Y[i]).DefaultIfEmpty(0.0).Max()).ToArray();
            return new BasePeakChromatogram(Scans.Select(s => s.RT).ToArray(), y, ChromatogramInfo("BPC"));
        }
    }

    /// <summary>
    /// The MS experiments of a sample; zero-based experiment indexes.
    /// </summary>
    public class MassSpectrometerSample
    {
        public List<MSExperiment> Experiments { get; set; } = new List<MSExperiment>();

        public int ExperimentCount
        {
            get { return Experiments.Count; }
        }

        /// <summary>
        /// Returns null for an index outside the experiments.
        /// </summary>
        public MSExperiment GetMSExperiment(int index)
        {
            return (index >= 0 && index < Experiments.Count) ? Experiments[index] : null;
        }

        /// <summary>
        /// The TIC of all experiments: cycle by cycle, the sum of the scans of that cycle at the
        /// time of the cycle's first scan.
        /// </summary>
        public TotalIonChromatogram GetTotalIonChromatogram()
        {
            var cycles = Experiments.Count == 0 ? 0 : Experiments.Max(e => e.Scans.Count);
            var x = new double[cycles];
            var y = new double[cycles];
            for(var c = 0; c < cycles; c++)
            {
                var scans = Experiments.Where(e => c < e.Scans.Count).Select(e => e.Scans[c]).ToList();
                x[c] = scans[0].RT;
                y[c] = scans.Sum(s => s.Y.Sum());
            }
            var description = "TIC of all experiments";
            return new TotalIonChromatogram(x, y, new XYDataInfo(description, String.Format("{0} ({1})", description, Experiments.Count), "cps"));
        }
    }
}
