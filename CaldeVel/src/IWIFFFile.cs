/*
 * Declares the COM contract for reading an opened data file. Data is addressed by a chain of
 * indices: sample, then period, then experiment or cycle. Each count method takes the indices of
 * the levels above it, so a caller walks the file from the sample level downward. Spectrum and
 * chromatogram reads fill objects that the caller supplies, and report results through out
 * parameters. Separate groups of members handle DAD and ADC devices, which are addressed per
 * sample by a device ID.
 */
using System;
using System.Runtime.InteropServices;


namespace CaldeVel
{
    [ComVisible(true), Guid("D43B9F03-1709-47c8-9D8D-ADC5F7863CC6")]
    public interface IWIFFFile
    {
        int GetActualNumberOfSamples
        {
            get;
        }

        /// <summary>
        /// Counted per sample; the period count needs a sample index first.
        /// </summary>
        int GetActualNumberOfPeriods(int sample);

        /// <summary>
        /// Experiments are counted per period within a sample.
        /// </summary>
        int GetNumberOfExperiments(int sample, int period);

        int GetActualNumberOfCycles(int sample, int period);

        /// <summary>
        /// All four indices are needed to pick out one cycle's time.
        /// </summary>
        float GetActualTimeFromPeriodAndCycle(int sample, int period, int experiment, int cycle);

        /// <summary>
        /// Returns all of a sample's acquisition details in one call through out parameters. The
        /// acquisition time comes back as a 32-bit integer.
        /// </summary>
        void GetDABSInfo(int sample, out short methodID, out string sampleName, out string sampleID, out string vialNumber,
            out short rackNumber, out string rackID, out Int32 acquisitionTime);

        object GetExperimentObject(int sample, int period, int experiment);

        object GetMassSpecMethod(int sample);

        string GetSampleName(int sample);

        /// <summary>
        /// Fills the Spectrum passed in. The actual period and time window come back separately
        /// from the requested startTime and endTime, together with the number of scans.
        /// </summary>
        void GetSpectrum(int sample, int period, int experiment, float startTime, float endTime, Spectrum piSpectrum,
            out int inRealTimeMode, out int numberOfScans, out int actualPeriod, out float actualStartTime, out float actualEndTime);

        /// <summary>
        /// Fills the Chromatogram passed in; unlike GetSpectrum, it takes no period or time range.
        /// </summary>
        void GetTIC(int sample, int experiment, Chromatogram piChrom);

        /// <summary>
        /// Same signature as GetTIC, filling a Chromatogram supplied by the caller.
        /// </summary>
        void GetBPC(int sample, int experiment, Chromatogram piChrom);

        void GetNumberOfDADChannels(int sample, int deviceID, out short numberOfChannels);

        void GetNumberOfDADScans(int sample, int deviceID, out int numberOfDevices);

        /// <summary>
        /// The deviceID returned here is the one passed to the other DAD methods.
        /// </summary>
        void GetDADDeviceID(int sample, out int deviceID);

        void GetDADDeviceInfo(int sample, int deviceID, out string deviceName, out string modelName, out int deviceType);

        /// <summary>
        /// Unlike GetSpectrum, this takes no period or experiment and reports no actual period.
        /// </summary>
        void GetDADSpectrum(int sample, float startTime, float endTime,
            Spectrum piSpectrum, out int inRealTimeMode, out int dadNumberOfScans, out float actualStartTime, out float actualEndTime);

        /// <summary>
        /// Offset is an input value. The status flag comes back as an int out parameter.
        /// </summary>
        void GetADC(int sample, int deviceID, int channel, double Offset, Chromatogram piChromatogram, out int allDataAvailableNow);

        void GetADCChannelInfo(int sample, int deviceID, int channel, out string channelName);

        void GetADCDeviceInfo(int sample, int deviceID, out int numberOfChannels, out string deviceName, out string modelName, out int deviceType);

        /// <summary>
        /// Unlike the DAD device lookup, the ADC device count is a return value.
        /// </summary>
        int GetNumberOfADCDevices(int sample);


        void CloseWiffFile();

        string WiffFilename
        {
            get;
        }

        /// <summary>
        /// Returns the title through an out parameter, whereas GetSampleName returns its string
        /// directly.
        /// </summary>
        void GetSourceTypeTitleString(int sample, int period, int experiment, out string sourceTypeTitle);
    }
}
