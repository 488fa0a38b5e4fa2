/*
 * Opens a WIFF batch through the Clearcore2 Analyst data provider and answers IWIFFFile queries
 * about samples, periods, experiments, spectra, chromatograms and DAD/ADC detector data. Callers
 * pass 1-based sample numbers, converted with sample-1, while periods, experiments and cycles are
 * 0-based. The constructor derives periods from the distinct scan counts of each sample's
 * experiments and stores them in _scanCounts. The period-aware methods read that list and throw
 * InvalidDataException if building it failed. Results come back as new Experiment or MSMethod
 * wrappers, or are copied into caller-supplied Spectrum and Chromatogram objects through Assign.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Clearcore2.Data.AnalystDataProvider;
using Clearcore2.Data.DataAccess.SampleData;

namespace CaldeVel
{
    /// <summary>
    /// Emulates the wiff object library.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class WIFFFile : IWIFFFile
    {
        private AnalystWiffDataProvider _dataProvider;
        private Batch _wiffFile;
        private string _path;
        /// <summary>
        /// One sorted set per sample, at index sample-1, holding the distinct NumberOfScans values
        /// of its experiments; each value ends a period. Experiments with 100, 100 and 250 scans
        /// give {100, 250}: two periods. Null if reading any sample failed.
        /// </summary>
        private List<SortedSet<int>> _scanCounts;

        public WIFFFile(string path)
        {
            Clearcore2.Licensing.LicenseKeys.Keys = new string[] { "<?xml version=\"1.0\" encoding=\"utf-8\"?><license_key><company_name>COMPANY_NAME_PLACEHOLDER</company_name><product_name>ProcessingFramework</product_name><features>WiffReaderSDK</features><key_data>LICENSE_KEY_DATA_PLACEHOLDER</key_data></license_key>" };
            _dataProvider = new AnalystWiffDataProvider();
            _wiffFile = AnalystDataProviderFactory.CreateBatch(path, _dataProvider);
            _path = path;
            // Any failure while counting scans is caught so the file still opens; only the
            // period-based methods then throw.
            try
            {
                var n = GetActualNumberOfSamples;
                _scanCounts = new List<SortedSet<int>>(n);
                for(var s = 0; s < n; s++)
                {
                    var scanCounts = new SortedSet<int>();
                    var massSpec = _wiffFile.GetSample(s).MassSpectrometerSample;
                    var nExp = massSpec.ExperimentCount;
                    for(var e = 0; e < nExp; e++)
                    {
                        var exp = massSpec.GetMSExperiment(e);
                        // Duplicates collapse in the set, so experiments sharing a scan count add
                        // one period, not several.
                        scanCounts.Add(exp.Details.NumberOfScans);
                    }
                    _scanCounts.Add(scanCounts);
                }
            }
            catch
            {
                _scanCounts = null;
            }
        }

        public void CloseWiffFile()
        {
            // Closes the data provider that the batch was created from.
            _dataProvider.Close();
        }

        public string WiffFilename
        {
            get { return _path; }
            set { throw new NotImplementedException(); }
        }

        public int GetActualNumberOfSamples
        {
            // Each call asks the batch for its sample names again and counts them.
            get { return _wiffFile.GetSampleNames().Count(); }
        }

        public int GetActualNumberOfPeriods(int sample)
        {
            if(_scanCounts == null)
                throw new System.IO.InvalidDataException();
            // The number of periods equals the number of distinct scan counts for the sample.
            return _scanCounts[sample-1].Count;
        }

        public int GetNumberOfExperiments(int sample, int period)
        {
            if(_scanCounts == null)
                throw new System.IO.InvalidDataException();
            var massSpec = _wiffFile.GetSample(sample-1).MassSpectrometerSample;
            var scanCounts = _scanCounts[sample-1];
            // Periods past the end have no experiments. Period 0 holds every experiment; a later
            // period holds only experiments whose scan count reaches that period's end. With {100,
            // 250}, an experiment of 100 scans is in period 0 only, while one of 250 is in both
            // periods.
            if(period >= scanCounts.Count)
                return 0;
            else if(period == 0)
                return massSpec.ExperimentCount;
            else
            {
                var count = 0;
                for(var e = 0; e < massSpec.ExperimentCount; e++)
                {
                    var exp = massSpec.GetMSExperiment(e);
                    if(exp.Details.NumberOfScans >= scanCounts.ElementAt(period))
                        count++;
                }
                return count;
            }
        }

        public int GetActualNumberOfCycles(int sample, int period)
        {
            if(_scanCounts == null)
                throw new System.IO.InvalidDataException();
            var scanCounts = _scanCounts[sample-1];
            // A period's cycles are the scans between its end and the previous period's end: with
            // {100, 250}, period 0 has 100 cycles and period 1 has 150.
            if(period >= scanCounts.Count)
                return 0;
            else if(period == 0)
                return scanCounts.ElementAt(0);
            else
                return scanCounts.ElementAt(period) - scanCounts.ElementAt(period - 1);
        }

        /// <summary>
        /// Maps a per-period experiment index to the experiment. Within a later period the index
        /// counts only the experiments that reach that period. With scan counts 100, 250, 250 for
        /// experiments 0 to 2, period 1 index 0 is experiment 1 and index 1 is experiment 2. Throws
        /// IndexOutOfRangeException for a bad period or an index past the period's experiments.
        /// </summary>
        private MSExperiment GetExperimentByPeriod(int sample, int period, int experiment)
        {
            if(_scanCounts == null)
                throw new System.IO.InvalidDataException();
            var massSpec = _wiffFile.GetSample(sample-1).MassSpectrometerSample;
            var scanCounts = _scanCounts[sample-1];
            if(period < 0 || period >= scanCounts.Count)
                throw new IndexOutOfRangeException();
            else if(period == 0)
                return massSpec.GetMSExperiment(experiment);
            else
            {
                var count = 0;
                for(var e = 0; e < massSpec.ExperimentCount; e++)
                {
                    var exp = massSpec.GetMSExperiment(e);
                    if(exp.Details.NumberOfScans >= scanCounts.ElementAt(period))
                    {
                        if(count == experiment)
                            return exp;
                        count++;
                    }
                }
            }
            throw new IndexOutOfRangeException();
        }

        public float GetActualTimeFromPeriodAndCycle(int sample, int period, int experiment, int cycle)
        {
            if(_scanCounts == null)
                throw new System.IO.InvalidDataException();
            var massSpec = _wiffFile.GetSample(sample-1).MassSpectrometerSample;
            var scanCounts = _scanCounts[sample-1];
            // Periods past the end give 0 instead of throwing.
            if(period >= scanCounts.Count)
                return 0.0f;
            var exp = GetExperimentByPeriod(sample, period, experiment);
            // Cycles count from the start of the period, so the previous period's end is added:
            // period 1 cycle 5 with {100, 250} reads scan 105.
            var firstCycle = 0;
            if(period > 0)
                firstCycle = scanCounts.ElementAt(period - 1);
            var spectrumInfo = exp.GetMassSpectrumInfo(firstCycle + cycle);
            // StartRT is multiplied by 60, the inverse of the division by 60 that GetSpectrum
            // applies to its times.
            return (float)(spectrumInfo.StartRT * 60.0);
        }

        public void GetDABSInfo(int sample, out short methodID, out string sampleName, out string sampleID, out string vialNumber, out short rackNumber, out string rackID, out int acquisitionTime)
        {
            var s = _wiffFile.GetSample(sample-1);
            // methodID and rackNumber are always 0; the rack appears only as text in rackID.
            methodID = 0;
            sampleName = s.Details.SampleName;
            sampleID = s.Details.SampleID;
            vialNumber = s.Details.Vial;
            rackNumber = 0;
            rackID = s.Details.Rack;
            // The Unix epoch is converted with ToLocalTime before subtracting, and the int cast
            // drops fractional seconds.
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, 0).ToLocalTime();
            TimeSpan span = s.Details.AcquisitionDateTime - epoch;
            acquisitionTime = (int)span.TotalSeconds;
        }

        public object GetExperimentObject(int sample, int period, int experiment)
        {
            if(_scanCounts == null)
                throw new System.IO.InvalidDataException();
            // Wraps the same period-relative experiment that GetExperimentByPeriod finds.
            return new Experiment(GetExperimentByPeriod(sample, period, experiment));
        }

        public object GetMassSpecMethod(int sample)
        {
            return new MSMethod(_wiffFile.GetSample(sample-1));
        }

        public string GetSampleName(int sample)
        {
            return _wiffFile.GetSample(sample-1).Details.SampleName;
        }

        public void GetSpectrum(int sample, int period, int experiment, float startTime, float endTime, Spectrum piSpectrum,
            out int inRealTimeMode, out int numberOfScans, out int actualPeriod, out float actualStartTime, out float actualEndTime)
        {
            var massSpec = _wiffFile.GetSample(sample-1).MassSpectrometerSample;
            var exp = GetExperimentByPeriod(sample, period, experiment);
            // Requested times are divided by 60 before the spectrum is read, so 90 becomes 1.5.
            var startTimeMinutes = (double)startTime / 60.0;
            var endTimeMinutes = (double)endTime / 60.0;
            var massSpectrum = exp.GetMassSpectrum(startTimeMinutes, endTimeMinutes);
            // Continuum spectra are passed through AddZeros with argument 1 first; centroid data
            // is left unchanged.
            if(massSpectrum.ContinuumData)
            {
                exp.AddZeros(massSpectrum, 1);
            }
            // Real-time mode, scan count and period are fixed values, and the requested times are
            // echoed back as the actual times.
            inRealTimeMode = 0;
            numberOfScans = 1;
            actualPeriod = 0;
            actualStartTime = startTime;
            actualEndTime = endTime;
            // The caller's object is filled only when its exact type is Spectrum. It is paired
            // with a fresh Experiment wrapper for the same period and index, so its mass-range
            // members work.
            if(piSpectrum.GetType() == typeof(Spectrum))
            {                
                piSpectrum.Assign(massSpectrum, (Experiment)GetExperimentObject(sample, period, experiment));
            }
        }

        public void GetTIC(int sample, int experiment, Chromatogram piChrom)
        {
            var massSpec = _wiffFile.GetSample(sample-1).MassSpectrometerSample;
            // experiment is a raw 0-based index into the sample's experiments, not a per-period
            // one.
            var exp = massSpec.GetMSExperiment(experiment);
            TotalIonChromatogram tic;
            // With no experiment returned, the sample-wide TIC is used. With no chromatogram
            // returned, the caller's object is left unchanged.
            if(exp == null)
                tic = massSpec.GetTotalIonChromatogram();
            else
                tic = exp.GetTotalIonChromatogram();
            if(tic != null)
            {
                piChrom.Assign(tic);
            }
        }

        public void GetBPC(int sample, int experiment, Chromatogram piChrom)
        {
            var massSpec = _wiffFile.GetSample(sample-1).MassSpectrometerSample;
            var exp = massSpec.GetMSExperiment(experiment);
            /*
             * The getBPC method from the COM library creates a basepeak intensity chromatogram WITH min and max intensity values.
             * To emulate this we need to set the minimum intensity to some arbitrary, near-zero number.  Otherwise we'll not get any values!
             * A minimum intensity of 0.001 seems to replicate the behavior of the COM version.  We might need to choose a better value if
             * samples are coming up empty.  Pad with nulls for mass and max intensity; we only care about intensity.
             */
            var bpcSettings = new BasePeakChromatogramSettings(0.001, /* Mass Range = */ null, /* Intensity Range = */ null);
            var bpc = exp.GetBasePeakChromatogram(bpcSettings);
            // A null result leaves the caller's chromatogram as it was.
            if(bpc != null)
            {
                piChrom.Assign(bpc);
            }
        }

        public string GetWiffFileName
        {
            get { return _path; }
            set { throw new NotImplementedException(); }
        }

        public void GetNumberOfDADChannels(int sample, int deviceID, out short numberOfChannels)
        {
            var s = _wiffFile.GetSample(sample-1);
            numberOfChannels = 0;
            if(s.HasDADData)
            {
                var dadSample = s.DADSample;
                // Wavelength steps counted inclusively: 190 to 400 in steps of 2 gives 105 + 1 =
                // 106 channels.
                numberOfChannels = (short)((dadSample.EndWavelength - dadSample.StartWavelength) / dadSample.StepWavelength + 1);
            }
        }

        public void GetNumberOfDADScans(int sample, int deviceID, out int numberOfDevices)
        {
            var s = _wiffFile.GetSample(sample-1);
            numberOfDevices = 0;
            if(s.HasDADData)
            {
                // numberOfDevices receives the DAD spectrum count; samples without DAD data report
                // 0.
                numberOfDevices = s.DADSample.NumberOfSpectra;
            }
        }

        public void GetDADDeviceID(int sample, out int deviceID)
        {
            // A single DAD device is assumed, always reported as ID 0.
            deviceID = 0;
        }

        public void GetDADDeviceInfo(int sample, int deviceID, out string deviceName, out string modelName, out int deviceType)
        {
            var s = _wiffFile.GetSample(sample-1);
            deviceName = "";
            modelName = "";
            deviceType = 0;
            if(s.HasDADData)
            {
                // Samples without DAD data report empty names and type 0.
                deviceName = "DAD detector";
                modelName = s.Details.DADDetectorName;
            }
        }

        public void GetDADSpectrum(int sample, float startTime, float endTime, Spectrum piSpectrum, out int inRealTimeMode,
                                   out int dadNumberOfScans, out float actualStartTime, out float actualEndTime)
        {
            dadNumberOfScans = 0;
            actualStartTime = 0.0f;
            actualEndTime = 0.0f;
            inRealTimeMode = 0;
            var s = _wiffFile.GetSample(sample-1);
            if(s.HasDADData)
            {
                DADSample dadSample = s.DADSample;
                // Both times become spectrum indexes and the range is inclusive, so indexes 10 to
                // 14 count 5 scans. The actual times are those of the matched spectra, not the
                // requested ones.
                int startSpec = dadSample.FindSpectrumIndexByRT(startTime);
                int endSpec = dadSample.FindSpectrumIndexByRT(endTime);
                dadNumberOfScans = endSpec - startSpec + 1;
                actualStartTime = (float)dadSample.FindRTBySpectrumIndex(startSpec);
                actualEndTime = (float)dadSample.FindRTBySpectrumIndex(endSpec);
                WavelengthSpectrum spectrum = dadSample.GetWavelengthSpectrum(startSpec, endSpec);
                if(piSpectrum.GetType() == typeof(Spectrum))
                {
                    // Paired with no experiment, so the spectrum's mass-range members report 0.
                    piSpectrum.Assign(spectrum, null);
                }
            }
        }

        public void GetADC(int sample, int deviceID, int channel, double Offset, Chromatogram piChromatogram, out int allDataAvailableNow)
        {
            // Always reported as 1. When the sample has no ADC data the method returns before
            // touching the caller's chromatogram.
            allDataAvailableNow = 1;
            var s = _wiffFile.GetSample(sample-1);
            if(!s.HasADCData)
                return;
            // channel goes straight to the library as an index.
            ADCChromatogram chrom = s.ADCSample.GetADCData(channel);
            if(piChromatogram.GetType() == typeof(Chromatogram))
            {
                piChromatogram.Assign(chrom);
            }
        }

        public void GetADCChannelInfo(int sample, int deviceID, int channel, out string channelName)
        {
            channelName = "";
            var s = _wiffFile.GetSample(sample-1);
            if(s.HasADCData)
            {
                channelName = s.ADCSample.GetChannelNameAt(channel);
            }
        }

        public void GetADCDeviceInfo(int sample, int deviceID, out int numberOfChannels, out string deviceName, out string modelName, out int deviceType)
        {
            // The device name is fixed; the channel count is 0 for samples without ADC data.
            deviceName = "ADC Device";
            modelName = "";
            deviceType = 0;            
            var s = _wiffFile.GetSample(sample-1);
            numberOfChannels = s.HasADCData ? s.ADCSample.ChannelCount : 0;             
        }

        public int GetNumberOfADCDevices(int sample)
        {
            // Every sample reports exactly one ADC device.
            return 1;
        }

        public void GetSourceTypeTitleString(int sample, int period, int experiment, out string sourceTypeTitle)
        {
            if(_scanCounts == null)
                throw new System.IO.InvalidDataException();
            // Uses the same period-relative experiment lookup as GetExperimentObject.
            sourceTypeTitle = GetExperimentByPeriod(sample, period, experiment).Details.SourceType;
        }
    }
}
