// Stand-in for the Chromeleon SDK: the data vaults. A data vault is a folder under the data root (env var
// CHROMELEON_SDK_DATA, default: stubs/chromeleon/data) holding vault.json: {"users":[{"name","password","roles":[..]}]}.
// Inside it every folder is a Chromeleon folder, except those holding sequence.json, which are sequences:
//   {"description","instrument","created","updated","injections":[injection, ...]}
//   injection: {"name","created","updated","comment","concentrationLevel","dilutionFactor","identification","type"
//     (InjectionType),"volume","injectTime","instrumentMethod","position","processingMethod","status" (InjectionStatus),
//     "weight","signals":[..],"spectralFields":[..],"msRawItems":[..]}
//   signal: {"name","device","label","user","continuous","evaluated","finished","virtual","timeAxis","signalAxis",
//     "points":[[time, value], ...]}; an axis is {"quantity","unit"}
//   spectral field: {"name","device","serialNumber","detectorType","finished","timeContinuous","scanAxis","signalAxis",
//     "timeAxis","metadata":[{"name","value","digits"}],"spectra":[{"time","integrationTime","referenceBandwidth",
//     "referenceWavelength","comment","metadata","points":[[wavelength, value], ...]}]}
//   MS raw item: as a spectral field, plus "model","hardwareVersion","softwareVersion","expectedRuntime",
//     "massResolution","toleranceUnit", with "scans":[{"time","filter","centroid","points":[[m/z, intensity], ...]}]
// Axis ranges, steps, MS file header figures (first/last scan, times, masses, intensities) and base peaks are worked
// out from the points.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Thermo.Chromeleon.Sdk.Interfaces.Acquisition;
using Thermo.Chromeleon.Sdk.Interfaces.Data;
using Thermo.Chromeleon.Sdk.Interfaces.RawData;
using Thermo.Chromeleon.Sdk.Interfaces.RawData.Collections;

namespace Thermo.Chromeleon.Sdk.Common
{
    /// <summary>Finds the data vaults under the data root and the item at a URL.</summary>
    internal static class VaultStore
    {
        internal const string cDataRootVariable = "CHROMELEON_SDK_DATA";
        internal const string cScheme = "chrom";
        internal const string cHost = "localhost";

        internal static string DataRoot
        {
            get
            {
                var wRoot = Environment.GetEnvironmentVariable(cDataRootVariable);
                return !string.IsNullOrEmpty(wRoot) ? wRoot : typeof(VaultStore).Assembly
                    .GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "DataRoot").Value;
            }
        }

        /// <summary>
        /// Lists as vaults only the folders directly under the data root that hold vault.json,
        /// sorted ordinally and rebuilt from disk on every read, so each call returns new item
        /// objects; in this stub a vault is a folder of JSON files, while Chromeleon keeps its data
        /// vaults in databases.
        /// </summary>
        internal static List<DataVaultItem> Vaults =>
            Directory.GetDirectories(DataRoot).Where(d => File.Exists(Path.Combine(d, "vault.json")))
                .OrderBy(d => d, StringComparer.Ordinal).Select(d => new DataVaultItem(d)).ToList();

        /// <summary>
        /// chrom://localhost/Vault/Folder/Sequence?Injection#Channel: the path walks folders and sequences,
        /// the query names an injection, the fragment a channel. Null when nothing is there.
        /// </summary>
        internal static IDataItem Find(Uri aUrl)
        {
            if (!aUrl.IsAbsoluteUri || aUrl.Scheme != cScheme)
            {
                return null;
            }
            var wNames = aUrl.AbsolutePath.Split(new[] {'/'}, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (aUrl.Query.Length > 1) wNames.Add(aUrl.Query.Substring(1));
            if (aUrl.Fragment.Length > 1) wNames.Add(aUrl.Fragment.Substring(1));
            wNames = wNames.Select(Uri.UnescapeDataString).ToList();
            if (wNames.Count == 0)
            {
                return null;
            }

            IDataItem wItem = Vaults.FirstOrDefault(v => v.Name == wNames[0]);
            foreach (var wName in wNames.Skip(1))
            {
                wItem = (wItem as IParentItem)?.Children.FirstOrDefault(c => c.Name == wName);
            }
            return wItem;
        }

        internal static DateTime Time(JToken aToken, DateTime aDefault) => aToken == null ? aDefault : (DateTime) aToken;

        internal static string Text(JToken aToken) => aToken == null ? "" : (string) aToken;

        internal static DataPointList Points(JToken aPoints) =>
            new DataPointList((aPoints ?? new JArray()).Select(p => new DataPoint((double) p[0], (double) p[1])));

        internal static IEnumerable<IMetadataItem> MetadataItems(JToken aItems) =>
            (aItems ?? new JArray()).Select(m => new MetadataItem(m)).ToList();

        /// <summary>Quantity and unit from the definition, range from the values.</summary>
        internal static IAxis Axis(JToken aDefinition, IEnumerable<double> aValues) =>
            Axis(Text(aDefinition?["quantity"]), Text(aDefinition?["unit"]), aValues);

        internal static IAxis Axis(string aQuantity, string aUnit, IEnumerable<double> aValues)
        {
            var wValues = aValues.ToList();
            return new Axis
            {
                Quantity = aQuantity,
                Unit = aUnit,
                Min = wValues.Count > 0 ? wValues.Min() : 0,
                Max = wValues.Count > 0 ? wValues.Max() : 0
            };
        }

        /// <summary>Smallest and largest distance between neighbouring values.</summary>
        internal static (double Min, double Max) Steps(IEnumerable<double> aValues)
        {
            var wValues = aValues.ToList();
            var wSteps = wValues.Skip(1).Select((v, i) => v - wValues[i]).ToList();
            return wSteps.Count > 0 ? (wSteps.Min(), wSteps.Max()) : (0, 0);
        }
    }

    internal class DataPoint : IDataPoint
    {
        public DataPoint(double aX, double aY) { X = aX; Y = aY; }
        public double X { get; }
        public double Y { get; }
    }

    internal class DataPointList : List<IDataPoint>, IDataPointList
    {
        public DataPointList(IEnumerable<IDataPoint> aPoints) : base(aPoints) { }
    }

    internal class Axis : IAxis
    {
        public double Min { get; set; }
        public double Max { get; set; }
        public string Quantity { get; set; }
        public string Unit { get; set; }
    }

    internal class MetadataItem : IMetadataItem
    {
        public MetadataItem(JToken aItem)
        {
            Name = VaultStore.Text(aItem["name"]);
            var wValue = aItem["value"];
            var wIsNumber = wValue != null && (wValue.Type == JTokenType.Integer || wValue.Type == JTokenType.Float);
            NumericValue = wIsNumber ? (double?) (double) wValue : null;
            StringValue = wValue == null ? "" : (string) wValue;
            Digits = (int?) aItem["digits"] ?? 0;
        }
        public string Name { get; }
        public double? NumericValue { get; }
        public string StringValue { get; }
        public int Digits { get; }
    }

    internal class OperationInfo : IOperationInfo
    {
        public OperationInfo(DateTime aStartTime) { StartTime = aStartTime; }
        public DateTime StartTime { get; }
    }

    internal class PropertyValue<T> : IPropertyValue<T>
    {
        public PropertyValue(JToken aValue) { Value = aValue == null ? default(T) : aValue.ToObject<T>(); }
        public T Value { get; }
    }

    /// <summary>What all items share: name, URL, parent, vault and times.</summary>
    internal abstract class VaultItem : IDataItem
    {
        protected VaultItem(string aName, Uri aUrl, IParentItem aParent, IDataVault aVault)
        {
            Name = aName;
            Url = aUrl;
            Parent = aParent;
            DataVault = aVault;
        }
        public string Name { get; }
        public Uri Url { get; }
        public IParentItem Parent { get; }
        public IDataVault DataVault { get; protected set; }
        public IOperationInfo Creation { get; protected set; }
        public IOperationInfo LastUpdate { get; protected set; }
        public virtual void Reload() { }

        /// <summary>Url of a child: a sub-path, "?injection" or "#channel" (aSeparator).</summary>
        internal Uri ChildUrl(string aSeparator, string aName) =>
            new Uri(Url.AbsoluteUri.TrimEnd('/') + aSeparator + Uri.EscapeDataString(aName));
    }

    /// <summary>Vault root and folders: folders on disk whose sub-folders are folders or sequences.</summary>
    internal abstract class DirectoryItem : VaultItem, IParentItem
    {
        protected readonly string DirectoryPath;

        protected DirectoryItem(string aPath, Uri aUrl, IParentItem aParent, IDataVault aVault)
            : base(Path.GetFileName(aPath), aUrl, aParent, aVault)
        {
            DirectoryPath = aPath;
            Reload();
        }

        public override void Reload()
        {
            Creation = new OperationInfo(Directory.GetCreationTime(DirectoryPath));
            LastUpdate = new OperationInfo(Directory.GetLastWriteTime(DirectoryPath));
        }

        public IEnumerable<IDataItem> Children =>
            Directory.GetDirectories(DirectoryPath).OrderBy(d => d, StringComparer.Ordinal)
                .Select(d => File.Exists(Path.Combine(d, "sequence.json"))
                    ? (IDataItem) new SequenceItem(d, this)
                    : new FolderItem(d, this)).ToList();

        internal Uri ChildUrlOf(string aPath) => ChildUrl("/", Path.GetFileName(aPath));
    }

    internal class DataVaultItem : DirectoryItem, IDataVault
    {
        public DataVaultItem(string aPath)
            : base(aPath, new Uri(VaultStore.cScheme + "://" + VaultStore.cHost + "/" + Uri.EscapeDataString(Path.GetFileName(aPath))), null, null)
        {
            DataVault = this;
        }

        /// <summary>Users of vault.json: name, password and roles.</summary>
        internal IEnumerable<JToken> Users =>
            (JObject.Parse(File.ReadAllText(Path.Combine(DirectoryPath, "vault.json")))["users"] ?? new JArray()).ToList();

        public override string ToString() => Url.ToString();
    }

    internal class FolderItem : DirectoryItem, IFolder
    {
        public FolderItem(string aPath, DirectoryItem aParent)
            : base(aPath, aParent.ChildUrlOf(aPath), aParent, aParent.DataVault) { }
    }

    internal class SequenceItem : VaultItem, ISequence
    {
        private readonly string DirectoryPath;
        private List<IDataItem> Injections;

        public SequenceItem(string aPath, DirectoryItem aParent)
            : base(Path.GetFileName(aPath), aParent.ChildUrlOf(aPath), aParent, aParent.DataVault)
        {
            DirectoryPath = aPath;
            Reload();
        }

        public string Description { get; private set; }
        public string Instrument { get; private set; }
        public IEnumerable<IDataItem> Children => Injections;

        public override void Reload()
        {
            var wSequence = JObject.Parse(File.ReadAllText(Path.Combine(DirectoryPath, "sequence.json")));
            Description = VaultStore.Text(wSequence["description"]);
            Instrument = VaultStore.Text(wSequence["instrument"]);
            Creation = new OperationInfo(VaultStore.Time(wSequence["created"], Directory.GetCreationTime(DirectoryPath)));
            LastUpdate = new OperationInfo(VaultStore.Time(wSequence["updated"], Creation.StartTime));
            Injections = (wSequence["injections"] ?? new JArray())
                .Select(i => (IDataItem) new InjectionItem((JObject) i, this)).ToList();
        }
    }

    internal class InjectionItem : VaultItem, IInjection
    {
        public InjectionItem(JObject aInjection, SequenceItem aSequence)
            : base((string) aInjection["name"], aSequence.ChildUrl("?", (string) aInjection["name"]), aSequence, aSequence.DataVault)
        {
            Creation = new OperationInfo(VaultStore.Time(aInjection["created"], aSequence.Creation.StartTime));
            LastUpdate = new OperationInfo(VaultStore.Time(aInjection["updated"], Creation.StartTime));
            Comment = new PropertyValue<string>(aInjection["comment"]);
            ConcentrationLevel = new PropertyValue<string>(aInjection["concentrationLevel"]);
            DilutionFactor = new PropertyValue<double?>(aInjection["dilutionFactor"]);
            Identification = new PropertyValue<string>(aInjection["identification"]);
            InjectionVolume = new PropertyValue<double?>(aInjection["volume"]);
            InstrumentMethodName = new PropertyValue<string>(aInjection["instrumentMethod"]);
            Position = new PropertyValue<string>(aInjection["position"]);
            ProcessingMethodName = new PropertyValue<string>(aInjection["processingMethod"]);
            Weight = new PropertyValue<double?>(aInjection["weight"]);
            InjectionType = aInjection["type"]?.ToObject<InjectionType>() ?? InjectionType.Unknown;
            Status = aInjection["status"]?.ToObject<InjectionStatus>() ?? InjectionStatus.Idle;
            InjectTime = (DateTime?) aInjection["injectTime"];

            var wChannels = new List<IDataItem>();
            wChannels.AddRange((aInjection["signals"] ?? new JArray()).Select(c => new SignalItem((JObject) c, this)));
            wChannels.AddRange((aInjection["spectralFields"] ?? new JArray()).Select(c => new SpectralFieldItem((JObject) c, this)));
            wChannels.AddRange((aInjection["msRawItems"] ?? new JArray()).Select(c => new MsRawDataItem((JObject) c, this)));
            Children = wChannels;
        }

        public IEnumerable<IDataItem> Children { get; }
        public IPropertyValue<string> Comment { get; }
        public IPropertyValue<string> ConcentrationLevel { get; }
        public IPropertyValue<double?> DilutionFactor { get; }
        public IPropertyValue<string> Identification { get; }
        public IPropertyValue<double?> InjectionVolume { get; }
        public IPropertyValue<string> InstrumentMethodName { get; }
        public IPropertyValue<string> Position { get; }
        public IPropertyValue<string> ProcessingMethodName { get; }
        public IPropertyValue<double?> Weight { get; }
        public InjectionType InjectionType { get; }
        public InjectionStatus Status { get; }
        public DateTime? InjectTime { get; }
    }

    /// <summary>A channel of an injection; its times are the injection's.</summary>
    internal abstract class ChannelItem : VaultItem
    {
        protected ChannelItem(JObject aChannel, InjectionItem aInjection)
            : base((string) aChannel["name"], aInjection.ChildUrl("#", (string) aChannel["name"]), aInjection, aInjection.DataVault)
        {
            Creation = aInjection.Creation;
            LastUpdate = aInjection.LastUpdate;
        }
    }

    internal class SignalMetadata : ISignalMetadata
    {
        public string ChannelName { get; set; }
        public string DetectorDevice { get; set; }
        public string Label { get; set; }
        public string User { get; set; }
        public bool IsContinuous { get; set; }
        public bool IsEvaluated { get; set; }
        public bool IsFinished { get; set; }
        public bool IsVirtualChannel { get; set; }
        public IAxis SignalAxis { get; set; }
        public IAxis TimeAxis { get; set; }
        public double StepMin { get; set; }
        public double StepMax { get; set; }
    }

    /// <summary>A 1D signal: "points" are [time, signal] pairs.</summary>
    internal class SignalItem : ChannelItem, ISignal
    {
        public SignalItem(JObject aSignal, InjectionItem aInjection) : base(aSignal, aInjection)
        {
            DataPoints = VaultStore.Points(aSignal["points"]);
            var wSteps = VaultStore.Steps(DataPoints.Select(p => p.X));
            Metadata = new SignalMetadata
            {
                ChannelName = Name,
                DetectorDevice = VaultStore.Text(aSignal["device"]),
                Label = VaultStore.Text(aSignal["label"]),
                User = VaultStore.Text(aSignal["user"]),
                IsContinuous = (bool?) aSignal["continuous"] ?? true,
                IsEvaluated = (bool?) aSignal["evaluated"] ?? false,
                IsFinished = (bool?) aSignal["finished"] ?? true,
                IsVirtualChannel = (bool?) aSignal["virtual"] ?? false,
                TimeAxis = VaultStore.Axis(aSignal["timeAxis"], DataPoints.Select(p => p.X)),
                SignalAxis = VaultStore.Axis(aSignal["signalAxis"], DataPoints.Select(p => p.Y)),
                StepMin = wSteps.Min,
                StepMax = wSteps.Max
            };
        }

        public ISignalMetadata Metadata { get; }
        public IDataPointList DataPoints { get; }
    }

    internal class SpectralMetadata : IMsRawMetadata
    {
        /// <summary>Reads the detector fields and works out the axes and time steps of the spectra.</summary>
        public SpectralMetadata(JObject aChannel, IList<(double Time, DataPointList Points)> aSpectra, DetectorType aDefaultType)
        {
            var wSteps = VaultStore.Steps(aSpectra.Select(s => s.Time));
            Name = (string) aChannel["name"];
            DetectorDevice = VaultStore.Text(aChannel["device"]);
            DetectorSerialNumber = VaultStore.Text(aChannel["serialNumber"]);
            DetectorType = aChannel["detectorType"]?.ToObject<DetectorType>() ?? aDefaultType;
            IsFinished = (bool?) aChannel["finished"] ?? true;
            IsTimeContinuous = (bool?) aChannel["timeContinuous"] ?? true;
            ScanAxis = VaultStore.Axis(aChannel["scanAxis"], aSpectra.SelectMany(s => s.Points).Select(p => p.X));
            SignalAxis = VaultStore.Axis(aChannel["signalAxis"], aSpectra.SelectMany(s => s.Points).Select(p => p.Y));
            TimeAxis = VaultStore.Axis(aChannel["timeAxis"], aSpectra.Select(s => s.Time));
            StepMin = wSteps.Min;
            StepMax = wSteps.Max;
            StructuredSpectrumMetadata = VaultStore.MetadataItems(aChannel["metadata"]);
        }

        public string Name { get; }
        public string DetectorDevice { get; }
        public string DetectorSerialNumber { get; }
        public DetectorType DetectorType { get; }
        public bool IsFinished { get; }
        public bool IsTimeContinuous { get; }
        public IAxis ScanAxis { get; }
        public IAxis SignalAxis { get; }
        public IAxis TimeAxis { get; }
        public double StepMin { get; }
        public double StepMax { get; }
        public IEnumerable<IMetadataItem> StructuredSpectrumMetadata { get; }
    }

    internal class Spectrum : DataPointList, ISpectrum
    {
        public Spectrum(JToken aSpectrum, SpectralMetadata aField) : base(VaultStore.Points(aSpectrum["points"]))
        {
            RetentionTime = (double) aSpectrum["time"];
            IntegrationTime = (double?) aSpectrum["integrationTime"] ?? 0;
            ReferenceBandwidth = (double?) aSpectrum["referenceBandwidth"] ?? 0;
            ReferenceScanAxisValue = (double?) aSpectrum["referenceWavelength"] ?? 0;
            Comment = VaultStore.Text(aSpectrum["comment"]);
            AdditionalMetadata = VaultStore.MetadataItems(aSpectrum["metadata"]);
            ScanAxis = VaultStore.Axis(aField.ScanAxis.Quantity, aField.ScanAxis.Unit, this.Select(p => p.X));
            SignalAxis = VaultStore.Axis(aField.SignalAxis.Quantity, aField.SignalAxis.Unit, this.Select(p => p.Y));
        }

        public double RetentionTime { get; }
        public double IntegrationTime { get; }
        public double ReferenceBandwidth { get; }
        public double ReferenceScanAxisValue { get; }
        public string Comment { get; }
        public IEnumerable<IMetadataItem> AdditionalMetadata { get; }
        public IAxis ScanAxis { get; }
        public IAxis SignalAxis { get; }
    }

    /// <summary>UV spectra over time: "spectra" hold a time and [wavelength, signal] points.</summary>
    internal class SpectralFieldItem : ChannelItem, ISpectralField
    {
        private readonly List<Spectrum> Spectra;

        public SpectralFieldItem(JObject aField, InjectionItem aInjection) : base(aField, aInjection)
        {
            var wSpectra = (aField["spectra"] ?? new JArray()).ToList();
            var wMetadata = new SpectralMetadata(aField,
                wSpectra.Select(s => ((double) s["time"], VaultStore.Points(s["points"]))).ToList(), DetectorType.UV);
            Metadata = wMetadata;
            Spectra = wSpectra.Select(s => new Spectrum(s, wMetadata)).ToList();
        }

        public ISpectralFieldMetadata Metadata { get; }
        public int Count => Spectra.Count;
        public IEnumerable<ISpectrum> GetSpectra(IEnumerable<int> aIndexes) => aIndexes.Select(i => Spectra[i]).ToList();
    }

    internal class MassSpectrum : IMassSpectrum
    {
        public MassSpectrum(int aScanNumber, JToken aScan)
        {
            ScanNumber = aScanNumber;
            RetentionTime = (double) aScan["time"];
            Filter = VaultStore.Text(aScan["filter"]);
            IsCentroid = (bool?) aScan["centroid"] ?? true;
            DataPoints = VaultStore.Points(aScan["points"]);
            var wBasePeak = DataPoints.OrderByDescending(p => p.Y).FirstOrDefault();
            BasePeakMass = wBasePeak?.X ?? 0;
            BasePeakIntensity = wBasePeak?.Y ?? 0;
        }

        public int ScanNumber { get; }
        public double RetentionTime { get; }
        public double BasePeakMass { get; }
        public double BasePeakIntensity { get; }
        public string Filter { get; }
        public bool IsCentroid { get; }
        public IDataPointList DataPoints { get; }
    }

    internal class MsFileHeader : IMsFileHeader
    {
        public string Name { get; set; }
        public string Model { get; set; }
        public string SerialNumber { get; set; }
        public string HardwareVersion { get; set; }
        public string SoftwareVersion { get; set; }
        public bool HasMsDetector { get; set; }
        public int FirstSpectrum { get; set; }
        public int LastSpectrum { get; set; }
        public double StartTime { get; set; }
        public double EndTime { get; set; }
        public double ExpectedRuntime { get; set; }
        public double LowMass { get; set; }
        public double HighMass { get; set; }
        public double MassResolution { get; set; }
        public double MaxIntensity { get; set; }
        public double MaxIntegratedIntensity { get; set; }
        public MsToleranceUnits ToleranceUnit { get; set; }
    }

    /// <summary>MS scans: "scans" hold a time, filter and [m/z, intensity] points; scan numbers start at 1.</summary>
    internal class MsRawDataItem : ChannelItem, IMsRawItem
    {
        private readonly List<MassSpectrum> Scans;

        public MsRawDataItem(JObject aItem, InjectionItem aInjection) : base(aItem, aInjection)
        {
            Scans = (aItem["scans"] ?? new JArray()).Select((s, i) => new MassSpectrum(i + 1, s)).ToList();
            Metadata = new SpectralMetadata(aItem,
                Scans.Select(s => (s.RetentionTime, (DataPointList) s.DataPoints)).ToList(), DetectorType.Mass_Spectrometer);
            var wPoints = Scans.SelectMany(s => s.DataPoints).ToList();
            FileHeader = new MsFileHeader
            {
                Name = Metadata.DetectorDevice,
                Model = VaultStore.Text(aItem["model"]),
                SerialNumber = Metadata.DetectorSerialNumber,
                HardwareVersion = VaultStore.Text(aItem["hardwareVersion"]),
                SoftwareVersion = VaultStore.Text(aItem["softwareVersion"]),
                HasMsDetector = Metadata.DetectorType == DetectorType.Mass_Spectrometer,
                FirstSpectrum = 1,
                LastSpectrum = Scans.Count,
                StartTime = Scans.Count > 0 ? Scans.First().RetentionTime : 0,
                EndTime = Scans.Count > 0 ? Scans.Last().RetentionTime : 0,
                ExpectedRuntime = (double?) aItem["expectedRuntime"] ?? 0,
                LowMass = wPoints.Count > 0 ? wPoints.Min(p => p.X) : 0,
                HighMass = wPoints.Count > 0 ? wPoints.Max(p => p.X) : 0,
                MassResolution = (double?) aItem["massResolution"] ?? 0,
                MaxIntensity = wPoints.Count > 0 ? wPoints.Max(p => p.Y) : 0,
                MaxIntegratedIntensity = Scans.Count > 0 ? Scans.Max(s => s.DataPoints.Sum(p => p.Y)) : 0,
                ToleranceUnit = aItem["toleranceUnit"]?.ToObject<MsToleranceUnits>() ?? MsToleranceUnits.Amu
            };
        }

        public IMsFileHeader FileHeader { get; }
        public IMsRawMetadata Metadata { get; }
        public IMassSpectrum GetSpectrum(int aScanNumber) => Scans[aScanNumber - 1];
    }
}
