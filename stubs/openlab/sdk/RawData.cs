// Stand-in for the Agilent OpenLab SDK (not the vendor's code): the raw data reader, written from openlab2mcds' calls.
// Its raw file is a plain JSON stand-in format:
// {"Signals":[{"TraceId","ChannelName","Description","DetectorType":"UVVis","TypeOfSignal":"Spectra","DeviceNumber","DeviceName",
//   "Units","Slope","ScaleFactor","XUnit","YUnit","TimeUnit":"Minutes",
//   "Spectra":[{"Time", "XMin","XStep","Y":[..]} (equidistant) or {"Time","X":[..],"Y":[..]} ]}]}
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Agilent.OpenLab.Framework.DataAccess;
using Agilent.OpenLab.Framework.DataAccess.CoreType;
using Agilent.OpenLab.Framework.DataAccess.CoreTypes;
using Agilent.OpenLab.Framework.DataAccess.Raw;
using Newtonsoft.Json;

namespace Agilent.OpenLab.RawData
{
    /// <summary>
    /// Reads the signals of a raw injection file and the spectra of its spectral signals.
    /// </summary>
    public class RawDataReader : IDisposable
    {
        private readonly List<SignalMetadata> SignalList;

        public RawDataReader(Stream aStream)
        {
            using (var reader = new StreamReader(aStream))
                SignalList = JsonConvert.DeserializeObject<RawFile>(reader.ReadToEnd()).Signals;
        }

        public IEnumerable<SignalMetadata> Signals => SignalList;

        public SignalSpectra ReadSpectraData(string aTraceId)
        {
            var signal = SignalList.FirstOrDefault(s => s.TraceId == aTraceId) ?? throw new ArgumentException($"Trace '{aTraceId}' not found");
            return new SignalSpectra { Data = signal.Spectra.Select(s => s.Of(signal)).ToList() };
        }

        // MS raw data is not served (openlab2mcds never reaches it): these members only let the caller compile.
        public IChromData ExtractChromatogram(MsStreamsLocalFsProvider aProvider, string aTraceId, ChromatogramExtractionParameters aParameters) => throw new NotSupportedException("MS raw data");

        public IEnumerable<IExtractedSpectrum> ExtractSpectra(MsStreamsLocalFsProvider aProvider, string aTraceId, List<SpectrumExtractionParameters> aParameters) => throw new NotSupportedException("MS raw data");

        public ISignalInformation GetSignalInformation(MsStreamsLocalFsProvider aProvider, string aTraceId) => throw new NotSupportedException("MS raw data");

        public void Dispose()
        {
        }

        private class RawFile
        {
            public List<SignalMetadata> Signals { get; set; }
        }
    }

    /// <summary>
    /// The spectra of one signal.
    /// </summary>
    public class SignalSpectra
    {
        public IEnumerable<ISpectrumData> Data { get; internal set; }
    }

    /// <summary>
    /// One signal of a raw file; start, end, minimum, maximum and counts come from its spectra.
    /// </summary>
    public class SignalMetadata
    {
        public string TraceId { get; set; }
        public string ChannelName { get; set; }
        public string Description { get; set; }
        public SpectraDetectorType DetectorType { get; set; }
        public SignalType TypeOfSignal { get; set; }
        public int DeviceNumber { get; set; }
        public string DeviceName { get; set; }
        public string Units { get; set; }
        public double Slope { get; set; } = 1;
        public double ScaleFactor { get; set; } = 1;
        public int DataContentSequenceNumber { get; set; }
        public string DataContentType { get; set; }
        public string DataChannelDescription { get; set; }
        public string DataChannelName { get; set; }
        public string XUnit { get; set; }
        public string YUnit { get; set; }
        public TimeUnit TimeUnit { get; set; }
        [JsonProperty]
        internal List<RawSpectrum> Spectra { get; set; } = new List<RawSpectrum>();

        public double StartTime => Spectra.Count > 0 ? Spectra.Min(s => s.Time) : 0;
        public double EndTime => Spectra.Count > 0 ? Spectra.Max(s => s.Time) : 0;
        public double Min => Spectra.SelectMany(s => s.Y).DefaultIfEmpty().Min();
        public double Max => Spectra.SelectMany(s => s.Y).DefaultIfEmpty().Max();
        public int NumberOfRecords => Spectra.Count;
        public int NumberOfValues => Spectra.Sum(s => s.Y.Length);
    }

    /// <summary>
    /// A stored spectrum: equidistant (XMin, XStep) or with its own X values.
    /// </summary>
    internal class RawSpectrum
    {
        public double Time { get; set; }
        public double XMin { get; set; }
        public double XStep { get; set; }
        public double[] X { get; set; }
        public double[] Y { get; set; } = new double[0];

        internal ISpectrumData Of(SignalMetadata aSignal)
        {
            return new Spectrum
            {
                Name = $"{aSignal.ChannelName} {Time}",
                Description = aSignal.Description,
                XUnit = aSignal.XUnit,
                YUnit = aSignal.YUnit,
                Time = Time,
                TimeUnit = aSignal.TimeUnit,
                Data = X == null ? new EquidistantData(XMin, XStep, Y) : new XYData(X, Y)
            };
        }

        private class Spectrum : ISpectrumData
        {
            public string Name { get; set; }
            public string Description { get; set; }
            public string XUnit { get; set; }
            public string YUnit { get; set; }
            public double Time { get; set; }
            public TimeUnit TimeUnit { get; set; }
            public IXYData Data { get; set; }
            public MsAcquisitionDetails MsAcquisitionDetails => null;
        }
    }

    /// <summary>
    /// Access to the MS streams of a raw file: not served by this stand-in (openlab2mcds never
    /// reaches it), declared only so that its caller compiles.
    /// </summary>
    public class MsStreamsLocalFsProvider : IDisposable
    {
        public MsStreamsLocalFsProvider(RawDataReader aReader, string aPath) => throw new NotSupportedException("MS raw data");

        public void Dispose()
        {
        }
    }
}

namespace Agilent.OpenLab.Framework.DataAccess
{
    /// <summary>
    /// X and Y values of a spectrum or chromatogram.
    /// </summary>
    public interface IXYData
    {
        double[] XValues { get; }
        double[] YValues { get; }
    }
}

namespace Agilent.OpenLab.Framework.DataAccess.Raw
{
    /// <summary>
    /// Values on an evenly spaced X axis: XMin, XMin + XStep, ...
    /// </summary>
    public class EquidistantData : IXYData
    {
        public double XMin { get; }
        public double XStep { get; }
        public double[] YValues { get; }
        public double[] XValues => Enumerable.Range(0, YValues.Length).Select(i => XMin + i * XStep).ToArray();

        public EquidistantData(double aXMin, double aXStep, double[] aYValues)
        {
            XMin = aXMin;
            XStep = aXStep;
            YValues = aYValues;
        }
    }

    /// <summary>
    /// Values with their own X axis.
    /// </summary>
    public class XYData : IXYData
    {
        public double[] XValues { get; }
        public double[] YValues { get; }

        public XYData(double[] aXValues, double[] aYValues)
        {
            XValues = aXValues;
            YValues = aYValues;
        }
    }
}

namespace Agilent.OpenLab.Framework.DataAccess.CoreTypes
{
    public enum SpectraDetectorType { UVVis }

    public enum SignalType { Spectra, Mass }

    public enum TimeUnit { Minutes }

    /// <summary>
    /// One spectrum of a signal.
    /// </summary>
    public interface ISpectrumData
    {
        string Name { get; }
        string Description { get; }
        string XUnit { get; }
        string YUnit { get; }
        double Time { get; }
        TimeUnit TimeUnit { get; }
        IXYData Data { get; }
        MsAcquisitionDetails MsAcquisitionDetails { get; }
    }

    /// <summary>
    /// MS settings of a spectrum (none for UV spectra).
    /// </summary>
    public class MsAcquisitionDetails
    {
        public string MsSpectrumStorageMode { get; set; }
        public double CollisionEnergy { get; set; }
        public double FragmentorVoltage { get; set; }
        public string IonizationMode { get; set; }
        public string IonPolarity { get; set; }
        public string MsScanType { get; set; }
        public string MsLevels { get; set; }
        public double QuadDetectorGain { get; set; }
        public double QuadElectronMultiplierVoltage { get; set; }
    }
}

// MS raw data extraction: not served by this stand-in (openlab2mcds never reaches it), declared only so that its caller compiles.
namespace Agilent.OpenLab.Framework.DataAccess.CoreType
{
    public enum ChromatogramExtractionType { AverageSpectrum }

    public class ChromatogramExtractionParameters
    {
        public ChromatogramExtractionType ExtractionType { get; set; }
    }

    public class SpectrumExtractionParameters
    {
        public double MinExtractionTime { get; set; }
        public double MaxExtractionTime { get; set; }
        public TimeUnit TimeUnit { get; set; }
        public List<TimeRange> ForegroundTimeRanges { get; set; }
    }

    public class TimeRange
    {
        public double BeginTime { get; set; }
        public double EndTime { get; set; }
    }

    public interface IChromData
    {
        IXYData Data { get; }
    }

    public interface IExtractedSpectrum
    {
        ISpectrumData SignalData { get; }
    }

    public interface ISignalInformation
    {
        MsRawDataInformation MSRawDataInformation { get; }
    }

    public class MsRawDataInformation
    {
        public MsAcquisitionDetails AcquisitionDetails { get; set; }
    }
}
