// Stand-in for the Chromeleon SDK (Thermo.Chromeleon.Sdk.*): the interfaces, enums and exception that
// chromeleon2mcds uses, with only the members it calls. Written from those calls; the data comes from the
// folder-tree data vaults read by Vault.cs.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Thermo.Chromeleon.Sdk.Interfaces.Acquisition;
using Thermo.Chromeleon.Sdk.Interfaces.RawData;
using Thermo.Chromeleon.Sdk.Interfaces.RawData.Collections;

namespace Thermo.Chromeleon.Sdk.Interfaces.Acquisition
{
    public enum DetectorType { Unknown, UV, Fluorescence, Mass_Spectrometer, Amperometry }
}

namespace Thermo.Chromeleon.Sdk.Interfaces.RawData.Collections
{
    /// <summary>Points of a signal or a spectrum, in X order.</summary>
    public interface IDataPointList : IReadOnlyList<IDataPoint> { }
}

namespace Thermo.Chromeleon.Sdk.Interfaces.RawData
{
    public enum MsToleranceUnits { Unknown, Mmu, Ppm, Amu }

    public interface IDataPoint
    {
        double X { get; }
        double Y { get; }
    }

    /// <summary>Range and meaning of one axis; Min and Max come from the data.</summary>
    public interface IAxis
    {
        double Min { get; }
        double Max { get; }
        string Quantity { get; }
        string Unit { get; }
    }

    /// <summary>A named value: numeric (with its digits) or text.</summary>
    public interface IMetadataItem
    {
        string Name { get; }
        double? NumericValue { get; }
        string StringValue { get; }
        int Digits { get; }
    }

    /// <summary>A UV spectrum of a spectral field: X is the scan axis (wavelength), Y the signal.</summary>
    public interface ISpectrum : IDataPointList
    {
        double RetentionTime { get; }
        double IntegrationTime { get; }
        double ReferenceBandwidth { get; }
        double ReferenceScanAxisValue { get; }
        string Comment { get; }
        IEnumerable<IMetadataItem> AdditionalMetadata { get; }
        IAxis ScanAxis { get; }
        IAxis SignalAxis { get; }
    }

    /// <summary>One scan of an MS raw item: X is m/z, Y the intensity.</summary>
    public interface IMassSpectrum
    {
        int ScanNumber { get; }
        double RetentionTime { get; }
        double BasePeakMass { get; }
        double BasePeakIntensity { get; }
        string Filter { get; }
        bool IsCentroid { get; }
        IDataPointList DataPoints { get; }
    }

    public interface ISpectralFieldMetadata
    {
        string Name { get; }
        string DetectorDevice { get; }
        string DetectorSerialNumber { get; }
        DetectorType DetectorType { get; }
        bool IsFinished { get; }
        bool IsTimeContinuous { get; }
        IAxis ScanAxis { get; }
        IAxis SignalAxis { get; }
        IAxis TimeAxis { get; }
        double StepMin { get; }
        double StepMax { get; }
        IEnumerable<IMetadataItem> StructuredSpectrumMetadata { get; }
    }

    public interface IMsRawMetadata : ISpectralFieldMetadata { }

    public interface ISignalMetadata
    {
        string ChannelName { get; }
        string DetectorDevice { get; }
        string Label { get; }
        string User { get; }
        bool IsContinuous { get; }
        bool IsEvaluated { get; }
        bool IsFinished { get; }
        bool IsVirtualChannel { get; }
        IAxis SignalAxis { get; }
        IAxis TimeAxis { get; }
        double StepMin { get; }
        double StepMax { get; }
    }
}

namespace Thermo.Chromeleon.Sdk.Interfaces.Data
{
    public enum InjectionType { Unknown, Blank, Check, Standard, MatrixBlank, Spiked, Unspiked }

    public enum InjectionStatus { Idle, Prepared, Running, Finished, Interrupted }

    /// <summary>When an item was created or last changed.</summary>
    public interface IOperationInfo
    {
        DateTime StartTime { get; }
    }

    /// <summary>A value of an injection property (null when not set).</summary>
    public interface IPropertyValue<T>
    {
        T Value { get; }
    }

    /// <summary>A data vault; ToString gives its URL, the prefix of all its items' URLs.</summary>
    public interface IDataVault
    {
        string Name { get; }
        Uri Url { get; }
    }

    public interface IDataItem
    {
        string Name { get; }
        Uri Url { get; }
        IParentItem Parent { get; }
        IDataVault DataVault { get; }
        IOperationInfo Creation { get; }
        IOperationInfo LastUpdate { get; }
        void Reload();
    }

    public interface IParentItem
    {
        IEnumerable<IDataItem> Children { get; }
    }

    public interface IFolder : IDataItem, IParentItem { }

    public interface ISequence : IDataItem, IParentItem
    {
        string Description { get; }
        string Instrument { get; }
    }

    public interface IInjection : IDataItem, IParentItem
    {
        IPropertyValue<string> Comment { get; }
        IPropertyValue<string> ConcentrationLevel { get; }
        IPropertyValue<double?> DilutionFactor { get; }
        IPropertyValue<string> Identification { get; }
        IPropertyValue<double?> InjectionVolume { get; }
        IPropertyValue<string> InstrumentMethodName { get; }
        IPropertyValue<string> Position { get; }
        IPropertyValue<string> ProcessingMethodName { get; }
        IPropertyValue<double?> Weight { get; }
        InjectionType InjectionType { get; }
        InjectionStatus Status { get; }
        DateTime? InjectTime { get; }
    }

    public interface ISignal : IDataItem
    {
        ISignalMetadata Metadata { get; }
        IDataPointList DataPoints { get; }
    }

    public interface ISpectralField : IDataItem
    {
        ISpectralFieldMetadata Metadata { get; }
        int Count { get; }
        IEnumerable<ISpectrum> GetSpectra(IEnumerable<int> aIndexes);
    }

    public interface IMsFileHeader
    {
        string Name { get; }
        string Model { get; }
        string SerialNumber { get; }
        string HardwareVersion { get; }
        string SoftwareVersion { get; }
        bool HasMsDetector { get; }
        int FirstSpectrum { get; }
        int LastSpectrum { get; }
        double StartTime { get; }
        double EndTime { get; }
        double ExpectedRuntime { get; }
        double LowMass { get; }
        double HighMass { get; }
        double MassResolution { get; }
        double MaxIntensity { get; }
        double MaxIntegratedIntensity { get; }
        MsToleranceUnits ToleranceUnit { get; }
    }

    public interface IMsRawItem : IDataItem
    {
        IMsFileHeader FileHeader { get; }
        IMsRawMetadata Metadata { get; }
        IMassSpectrum GetSpectrum(int aScanNumber);
    }

    public interface IItemFactory
    {
        /// <summary>Finds the item at the URL; false when there is none or it is not a T.</summary>
        bool TryGetItem<T>(Uri aUrl, out T aItem) where T : class, IDataItem;
    }
}

namespace Thermo.Chromeleon.Sdk.Interfaces.UserManagement
{
    public class UserManagementException : Exception
    {
        public UserManagementException(string aMessage) : base(aMessage) { }
    }

    public interface IRole
    {
        string Name { get; }
    }

    public interface ILogon
    {
        IEnumerable<IRole> AvailableRoles { get; }
        bool IsLoggedOn { get; }
        string LoggedOnUserName { get; }
        /// <summary>Logs on without a dialog; throws UserManagementException on a wrong user, password or role.</summary>
        void DoSilentLogon(string aUserName, string aPassword, IRole aRole);
        /// <summary>Asks for user and password in a logon dialog; not logged on when it is canceled.</summary>
        void DoLogon();
        void DoLogoff();
    }
}

namespace Thermo.Chromeleon.Sdk.Interfaces.UserInterface
{
    public interface IObjectPickerDialog
    {
        /// <summary>Makes items of this kind (e.g. typeof(ISequence)) selectable.</summary>
        void AddFilter(Type aItemType);
        DialogResult ShowDialog();
        IEnumerable<Uri> SelectedUrls { get; }
    }

    public interface IUserInterfaceFactory
    {
        IObjectPickerDialog CreateObjectPickerDialog();
    }
}
