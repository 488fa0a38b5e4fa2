// Stand-in for the Clearcore2 WIFF reader (sample data part): a batch of samples read from a stand-in WIFF file.
//
// The stand-in WIFF file is JSON: { "Samples": [ sample, ... ] }, each sample being
//   { "Details": { "SampleName", "SampleID", "Vial", "Rack", "Plate", "AcquisitionDateTime", "AcquisitionMethodName",
//                  "BatchName", "DADDetectorName", "DilutionFactor", "InjectionVolume", "InstrumentName",
//                  "InstrumentSerialNumber", "SampleComment", "SampleType", "SoftwareVersion", "UserName",
//                  "CustomFields": [ { "Name", "Value" } ], "Peaks": [ { "Name", "Concentration" } ] },
//     "MethodXml": "<...>",
//     "MassSpectrometerSample": { "Experiments": [ experiment, ... ] }   (see MSExperiment.cs),
//     "DADSample": { "StartWavelength", "EndWavelength", "StepWavelength", "Spectra": [ { "RT", "Y": [ ... ] } ] },
//     "ADCSample": { "Channels": [ { "Name", "Units", "X": [ times ], "Y": [ values ] } ] } }
// Retention times are in minutes. A sample without "DADSample" or "ADCSample" has no such data.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Clearcore2.Data.DataAccess.SampleData
{
    /// <summary>
    /// The samples of one stand-in WIFF file; zero-based sample indexes.
    /// </summary>
    public class Batch
    {
        public List<Sample> Samples { get; set; } = new List<Sample>();

        internal bool Closed;

        public string[] GetSampleNames()
        {
            return OpenSamples().Select(s => s.Details.SampleName).ToArray();
        }

        public Sample GetSample(int index)
        {
            return OpenSamples()[index];
        }

        private List<Sample> OpenSamples()
        {
            if(Closed)
                throw new ObjectDisposedException("Batch", "The WIFF file is closed.");
            return Samples;
        }
    }

    /// <summary>
    /// One sample: its details, method XML, mass spectrometer data and, when present, DAD and ADC data.
    /// </summary>
    public class Sample
    {
        public SampleInfo Details { get; set; }

        public string MethodXml { get; set; }

        public MassSpectrometerSample MassSpectrometerSample { get; set; } = new MassSpectrometerSample();

        public DADSample DADSample { get; set; }

        public ADCSample ADCSample { get; set; }

        public bool HasDADData
        {
            get { return DADSample != null; }
        }

        public bool HasADCData
        {
            get { return ADCSample != null; }
        }

        public string GetMethodXml()
        {
            return MethodXml;
        }
    }

    /// <summary>
    /// A name/value pair among a sample's custom fields.
    /// </summary>
    public class TCustomField
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// A named peak and its concentration in a sample.
    /// </summary>
    public class TPeak
    {
        public string Name { get; set; }
        public double Concentration { get; set; }
    }

    /// <summary>
    /// The descriptive fields of a sample, its custom fields and its peak concentrations.
    /// </summary>
    public class SampleInfo
    {
        public string SampleName { get; set; }
        public string SampleID { get; set; }
        public string Vial { get; set; }
        public string Rack { get; set; }
        public string Plate { get; set; }
        public DateTime AcquisitionDateTime { get; set; }
        public string AcquisitionMethodName { get; set; }
        public string BatchName { get; set; }
        public string DADDetectorName { get; set; }
        public double DilutionFactor { get; set; }
        public double InjectionVolume { get; set; }
        public string InstrumentName { get; set; }
        public string InstrumentSerialNumber { get; set; }
        public string SampleComment { get; set; }
        public string SampleType { get; set; }
        public string SoftwareVersion { get; set; }
        public string UserName { get; set; }
        public List<TCustomField> CustomFields { get; set; } = new List<TCustomField>();
        public List<TPeak> Peaks { get; set; } = new List<TPeak>();

        public int NumCustomFields
        {
            get { return CustomFields.Count; }
        }

        public string GetCustomFieldName(int index)
        {
            return CustomFields[index].Name;
        }

        public string GetCustomFieldValue(int index)
        {
            return CustomFields[index].Value;
        }

        public int NumPeakConcentrations
        {
            get { return Peaks.Count; }
        }

        public string GetPeakName(int index)
        {
            return Peaks[index].Name;
        }

        public double GetPeakConcentration(int index)
        {
            return Peaks[index].Concentration;
        }
    }

    /// <summary>
    /// One diode-array spectrum: its retention time (minutes) and one absorbance per wavelength.
    /// </summary>
    public class TDADSpectrum
    {
        public double RT { get; set; }
        public double[] Y { get; set; }
    }

    /// <summary>
    /// A wavelength spectrum: wavelengths (nm) and absorbances.
    /// </summary>
    public class WavelengthSpectrum : XYData
    {
        public WavelengthSpectrum(double[] x, double[] y, XYDataInfo info) : base(x, y, info, true) { }
    }

    /// <summary>
    /// The diode-array data of a sample: spectra over a wavelength range, in steps, by retention time.
    /// </summary>
    public class DADSample
    {
        public double StartWavelength { get; set; }
        public double EndWavelength { get; set; }
        public double StepWavelength { get; set; }
        public List<TDADSpectrum> Spectra { get; set; } = new List<TDADSpectrum>();

        public int NumberOfSpectra
        {
            get { return Spectra.Count; }
        }

        /// <summary>
        /// The index of the spectrum whose retention time (minutes) is nearest to rt.
        /// </summary>
        public int FindSpectrumIndexByRT(double rt)
        {
            var best = 0;
            for(var i = 1; i < Spectra.Count; i++)
            {
                if(Math.Abs(Spectra[i].RT - rt) < Math.Abs(Spectra[best].RT - rt))
                    best = i;
            }
            return best;
        }

        public double FindRTBySpectrumIndex(int index)
        {
            return Spectra[index].RT;
        }

        /// <summary>
        /// The mean of the spectra from startIndex to endIndex, both included.
        /// </summary>
        public WavelengthSpectrum GetWavelengthSpectrum(int startIndex, int endIndex)
        {
            var n = (int)Math.Round((EndWavelength - StartWavelength) / StepWavelength) + 1;
            var x = new double[n];
            var y = new double[n];
            for(var w = 0; w < n; w++)
            {
                x[w] = StartWavelength + w * StepWavelength;
                for(var i = startIndex; i <= endIndex; i++)
                    y[w] += Spectra[i].Y[w];
                y[w] /= endIndex - startIndex + 1;
            }
            var description = String.Format("DAD spectrum {0:0.###}-{1:0.###} min", Spectra[startIndex].RT, Spectra[endIndex].RT);
            return new WavelengthSpectrum(x, y, new XYDataInfo(description, description + String.Format(", {0} spectra", endIndex - startIndex + 1), "mAU"));
        }
    }

    /// <summary>
    /// One ADC channel: its name, units and values by time (minutes).
    /// </summary>
    public class TADCChannel
    {
        public string Name { get; set; }
        public string Units { get; set; }
        public double[] X { get; set; }
        public double[] Y { get; set; }
    }

    /// <summary>
    /// The data of one ADC channel as a chromatogram.
    /// </summary>
    public class ADCChromatogram : XYData
    {
        public ADCChromatogram(double[] x, double[] y, XYDataInfo info) : base(x, y, info, true) { }
    }

    /// <summary>
    /// The ADC channels of a sample; zero-based channel indexes.
    /// </summary>
    public class ADCSample
    {
        public List<TADCChannel> Channels { get; set; } = new List<TADCChannel>();

        public int ChannelCount
        {
            get { return Channels.Count; }
        }

        public string GetChannelNameAt(int index)
        {
            return Channels[index].Name;
        }

        public ADCChromatogram GetADCData(int index)
        {
            var c = Channels[index];
            var description = "ADC: " + c.Name;
            return new ADCChromatogram((double[])c.X.Clone(), (double[])c.Y.Clone(),
                new XYDataInfo(description, String.Format("{0} ({1} points)", description, c.X.Length), c.Units));
        }
    }
}
