using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CaldeVel;
using Xunit;

namespace CaldeVel.Tests
{
    /// <summary>
    /// Tests the CaldeVel jobs through WIFFFileControl and the COM interfaces, on a stand-in WIFF file.
    /// </summary>
    public class WIFFFileTests
    {
        // Sample 1: experiment 0 (profile Q1, 4 scans) and experiment 1 (MRM, 2 scans), so two periods; DAD and ADC data.
        // Sample 2: one negative SIM experiment, no DAD or ADC data.
        private const string cFile = """
            { "Samples": [
              { "Details": { "SampleName": "S1", "SampleID": "ID1", "Vial": "V1", "Rack": "R1", "AcquisitionDateTime": "2020-01-02T03:04:05",
                             "AcquisitionMethodName": "M1", "InstrumentName": "I1", "DADDetectorName": "D1", "SampleComment": "O'Neil <5> & \"dry\"",
                             "CustomFields": [ { "Name": "Note's", "Value": "a<b>" }, { "Name": "Study", "Value": "X7" } ],
                             "Peaks": [ { "Name": "Caf", "Concentration": 2.5 }, { "Name": "<Caf>", "Concentration": 1 } ] },
                "MethodXml": "<Method/>",
                "MassSpectrometerSample": { "Experiments": [
                  { "Details": { "ExperimentType": "MS", "ExperimentName": "Q1", "Polarity": "Positive", "SourceType": "ESI",
                                 "MassRangeInfo": [ { "Kind": "Full", "StartMass": 50, "EndMass": 500 } ] },
                    "ContinuumData": true,
                    "Scans": [ { "RT": 0.1, "X": [ 100.0, 100.5 ], "Y": [ 10, 20 ] }, { "RT": 0.2, "X": [ 100.0, 100.5 ], "Y": [ 30, 5 ] },
                               { "RT": 0.3, "X": [ 100.0, 100.5 ], "Y": [ 1, 2 ] }, { "RT": 0.4, "X": [ 100.0, 100.5 ], "Y": [ 3, 4 ] } ] },
                  { "Details": { "ExperimentType": "MRM", "ExperimentName": "MRM", "Polarity": "Positive", "SourceType": "ESI",
                                 "MassRangeInfo": [ { "Kind": "MRM", "Q1Mass": 200, "Q3Mass": 150, "CollisionEnergy": 30 },
                                                    { "Kind": "MRM", "Q1Mass": 200, "Q3Mass": 120, "CollisionEnergy": 40 } ] },
                    "Scans": [ { "RT": 0.15, "X": [ 120, 150 ], "Y": [ 7, 8 ] }, { "RT": 0.25, "X": [ 120, 150 ], "Y": [ 1, 2 ] } ] } ] },
                "DADSample": { "StartWavelength": 200, "EndWavelength": 300, "StepWavelength": 50,
                               "Spectra": [ { "RT": 0.1, "Y": [ 1, 2, 3 ] }, { "RT": 0.2, "Y": [ 3, 4, 5 ] }, { "RT": 0.3, "Y": [ 5, 6, 7 ] } ] },
                "ADCSample": { "Channels": [ { "Name": "P", "Units": "bar", "X": [ 0, 1 ], "Y": [ 5, 6 ] } ] } },
              { "Details": { "SampleName": "S2" },
                "MassSpectrometerSample": { "Experiments": [
                  { "Details": { "ExperimentType": "SIM", "ExperimentName": "Q1", "Polarity": "Negative",
                                 "MassRangeInfo": [ { "Kind": "SIM", "Mass": 193.1 } ] },
                    "Scans": [ { "RT": 0.1, "X": [ 193.1 ], "Y": [ 9 ] } ] } ] } } ] }
            """;

        /// <summary>
        /// Written once, when the class is first used, and shared by all tests; no test writes to
        /// it or deletes it, so the file stays in the temp folder.
        /// </summary>
        private static readonly string cPath = Write(cFile);

        private static string Write(string json)
        {
            // A GUID name keeps this file apart from the per-row files of the scan type theory and
            // from parallel test runs.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wiff.json");
            File.WriteAllText(path, json);
            return path;
        }

        private static IWIFFFile Open(string path = null)
        {
            IWIFFFileControl control = new WIFFFileControl();
            // A null path opens the shared fixture, so only the scan type theory passes its own
            // file.
            return control.GetWiffFileObject(path ?? cPath, 1);
        }

        [Fact]
        public void OpensFileAndReadsOneBasedSamplesAndSampleInfo()
        {
            var wiff = Open();
            // The sample count is read as a property, while the sample accessors take one-based
            // numbers: 1 and 2 are the two fixture samples.
            Assert.Equal(2, wiff.GetActualNumberOfSamples);
            Assert.Equal("S1", wiff.GetSampleName(1));
            Assert.Equal("S2", wiff.GetSampleName(2));
            wiff.GetDABSInfo(1, out short methodID, out string name, out string id, out string vial, out short rackNumber, out string rackID, out int time);
            Assert.Equal(("S1", "ID1", "V1", "R1"), (name, id, vial, rackID));
            // The fixture's acquisition time has no offset, so the expected value reads it as
            // local time, and the check holds in any time zone.
            Assert.Equal(new DateTimeOffset(new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Local)).ToUnixTimeSeconds(), time);
        }

        /// <summary>
        /// Sample 1 has 4 scans in experiment 0 and 2 in experiment 1. Period 0 runs while both
        /// have scans (2 experiments, 2 cycles), period 1 holds the 4 - 2 = 2 scans left in
        /// experiment 0 (1 experiment, 2 cycles), and period 2 is past the end and gives zeros.
        /// </summary>
        [Theory]
        [InlineData(0, 2, 2)]
        [InlineData(1, 1, 2)]
        [InlineData(2, 0, 0)]
        public void PeriodsFollowTheScanCountBoundaries(int period, int experiments, int cycles)
        {
            var wiff = Open();
            Assert.Equal(2, wiff.GetActualNumberOfPeriods(1));
            Assert.Equal(experiments, wiff.GetNumberOfExperiments(1, period));
            Assert.Equal(cycles, wiff.GetActualNumberOfCycles(1, period));
        }

        /// <summary>
        /// Times are RT minutes times 60: (0,0,0) is scan 0.1 min = 6 s, (0,1,1) is the MRM scan at
        /// 0.25 min = 15 s, (1,0,1) is experiment 0's fourth scan at 0.4 min = 24 s, and a period
        /// past the end gives 0; the last argument of Equal allows 3 decimal places.
        /// </summary>
        [Theory]
        [InlineData(0, 0, 0, 6.0f)]
        [InlineData(0, 1, 1, 15.0f)]
        [InlineData(1, 0, 1, 24.0f)]
        [InlineData(2, 0, 0, 0.0f)]
        public void CycleTimesAreSecondsCountedFromThePeriodStart(int period, int experiment, int cycle, float seconds)
        {
            Assert.Equal(seconds, Open().GetActualTimeFromPeriodAndCycle(1, period, experiment, cycle), 3);
        }

        /// <summary>
        /// Experiment 1 of period 0 is the MRM experiment: scan type 4, polarity 1 for positive,
        /// two transitions. Each transition gives Q1 in QstartMass, Q3 in QstepMass and the
        /// collision energy as the StartVal of its CE parameter.
        /// </summary>
        [Fact]
        public void ExperimentDescribesMassRangesAndTransitionCollisionEnergies()
        {
            var wiff = Open();
            var exp = (IExperiment)wiff.GetExperimentObject(1, 0, 1);
            wiff.GetSourceTypeTitleString(1, 0, 1, out string source);
            Assert.Equal((4, 1, 2, "ESI"), (exp.ScanType, exp.Polarity, exp.MassRangesCount, source));
            for(var m = 0; m < 2; m++)
            {
                var transition = (ITransition)exp.GetMassRange(m);
                var ce = (ICEParam)((IParamTable)transition.MassDepParamTbl).FindParameter("CE", out short idx);
                Assert.Equal((200.0, m == 0 ? 150.0 : 120.0, m == 0 ? 30.0f : 40.0f), (transition.QstartMass, transition.QstepMass, ce.StartVal));
            }
            // Period 1 holds only the experiment with 4 scans, which is experiment 0 there.
            Assert.Equal(1, ((IExperiment)wiff.GetExperimentObject(1, 1, 0)).MassRangesCount);
            // The SIM experiment of sample 2 is negative, so polarity 0; its one range gives the
            // SIM mass as QstartMass and a CE of 0, because the fixture gives it no collision
            // energy.
            var sim = (IExperiment)wiff.GetExperimentObject(2, 0, 0);
            Assert.Equal((0, 193.1, 0.0f), (sim.Polarity, ((ITransition)sim.GetMassRange(0)).QstartMass,
                ((ICEParam)((IParamTable)((ITransition)sim.GetMassRange(0)).MassDepParamTbl).FindParameter("CE", out short i)).StartVal));
        }

        /// <summary>
        /// The code depends on both fields: type MS gives 0 with name Q1 and 2 with Q3, while
        /// Neutral_Loss with Q1 gives 1 and Neutral_Gain with Q3 gives 3, and an MS name not in the
        /// rows gives 18.
        /// </summary>
        [Theory]
        [InlineData("Precursor", "Q1", 7)]
        [InlineData("MS", "Q1", 0)]
        [InlineData("Neutral_Loss", "Q1", 1)]
        [InlineData("MS", "Q3", 2)]
        [InlineData("Neutral_Gain", "Q3", 3)]
        [InlineData("MRM", "MRM", 4)]
        [InlineData("MS", "Precursor", 5)]
        [InlineData("MS", "PI", 6)]
        [InlineData("MS", "TOF MS", 8)]
        [InlineData("MS", "TOF Precursor Ion", 10)]
        [InlineData("Product", "EPI", 11)]
        [InlineData("MS", "EMS", 16)]
        [InlineData("MS", "Unknown", 18)]
        public void ScanTypeCodesFollowExperimentTypeAndName(string type, string name, short code)
        {
            // A one-sample file with one scan; type and name are pasted in unescaped, so a new row
            // must not put quotes or backslashes in them.
            var path = Write("{ \"Samples\": [ { \"Details\": { \"SampleName\": \"S\" }, \"MassSpectrometerSample\": { \"Experiments\": [ { \"Details\": "
                + "{ \"ExperimentType\": \"" + type + "\", \"ExperimentName\": \"" + name + "\" }, \"Scans\": [ { \"RT\": 0.1, \"X\": [ 1 ], \"Y\": [ 1 ] } ] } ] } } ] }");
            Assert.Equal(code, ((IExperiment)Open(path).GetExperimentObject(1, 0, 0)).ScanType);
        }

        /// <summary>
        /// TIC y is the sum of a scan's intensities and x its RT in minutes: scan 1 gives 10 + 20 =
        /// 30 at 0.1, and scan 4 gives 3 + 4 = 7 at 0.4. BPC keeps each scan's largest intensity:
        /// 20, 30, 2, 4.
        /// </summary>
        [Fact]
        public void TicAndBpcHoldOnePointPerScanWithOneBasedPointNumbers()
        {
            var wiff = Open();
            IChromatogram tic = new Chromatogram();
            wiff.GetTIC(1, 0, (Chromatogram)tic);
            tic.GetDataPoint(1, out double x1, out double y1);
            tic.GetDataPoint(4, out double x4, out double y4);
            Assert.Equal((4, 0.1, 30.0, 0.4, 7.0), (tic.GetNumberOfDataPoints, x1, y1, x4, y4));
            IChromatogram bpc = new Chromatogram();
            wiff.GetBPC(1, 0, (Chromatogram)bpc);
            bpc.GetData(out double[] xs, out double[] ys);
            Assert.Equal(new[] { 20.0, 30.0, 2.0, 4.0 }, ys);
            // An experiment past the last gives the TIC of all experiments.
            IChromatogram all = new Chromatogram();
            // Experiment 2 does not exist in period 0; the first point is 30 from experiment 0
            // plus 7 + 8 = 15 from the first MRM scan, giving 45, still over 4 points.
            wiff.GetTIC(1, 2, (Chromatogram)all);
            all.GetDataPoint(1, out double xa, out double ya);
            Assert.Equal((4, 0.1, 45.0), (all.GetNumberOfDataPoints, xa, ya));
        }

        /// <summary>
        /// 9 to 15 seconds is 0.15 to 0.25 minutes, so both MRM scans are summed: mass 120 gives 7
        /// + 1 = 8. Experiment 1 has no ContinuumData flag, so the spectrum reports itself
        /// centroided (1) and carries its two transitions as mass ranges.
        /// </summary>
        [Fact]
        public void SpectrumSumsTheScansOfTheTimeRangeInSecondsWithItsMassRanges()
        {
            ISpectrum spectrum = new Spectrum();
            Open().GetSpectrum(1, 0, 1, 9.0f, 15.0f, (Spectrum)spectrum, out int realTime, out int scans, out int period, out float start, out float end);
            spectrum.GetDataPoint(1, out double x, out double y);
            Assert.Equal((2, 120.0, 8.0, 1), (spectrum.GetNumberOfDataPoints, x, y, spectrum.IsCentroided));
            spectrum.GetQ1Mass(1, out double q1);
            spectrum.GetQ3Mass(1, out double q3);
            Assert.Equal((2, 200.0, 120.0), (spectrum.GetNumberOfMassRanges, q1, q3));
        }

        /// <summary>
        /// 6 to 9 seconds holds only the scan at 0.1 minutes. The profile scan of experiment 0
        /// gains a zero point one step of 0.5 below and above its data (99.5 and 101.0), while the
        /// MRM scan stays as it is; rounding x to 6 places removes float error in the padded
        /// masses.
        /// </summary>
        [Theory]
        [InlineData(0, new[] { 99.5, 100.0, 100.5, 101.0 }, new[] { 0.0, 10.0, 20.0, 0.0 })]
        [InlineData(1, new[] { 120.0, 150.0 }, new[] { 7.0, 8.0 })]
        public void OnlyContinuumSpectraArePaddedWithZeros(int experiment, double[] xs, double[] ys)
        {
            ISpectrum spectrum = new Spectrum();
            Open().GetSpectrum(1, 0, experiment, 6.0f, 9.0f, (Spectrum)spectrum, out int realTime, out int scans, out int period, out float start, out float end);
            Assert.Equal(xs.Length, spectrum.GetNumberOfDataPoints);
            for(var i = 0; i < xs.Length; i++)
            {
                spectrum.GetDataPoint(i + 1, out double x, out double y);
                Assert.Equal((xs[i], ys[i]), (Math.Round(x, 6), y));
            }
        }

        /// <summary>
        /// The DAD model comes from DADDetectorName, and the channel count is (300 - 200) / 50 + 1
        /// = 3 wavelengths.
        /// </summary>
        [Fact]
        public void DadGivesChannelsScansAndTheSpectrumOfATimeRange()
        {
            var wiff = Open();
            wiff.GetDADDeviceID(1, out int device);
            wiff.GetDADDeviceInfo(1, device, out string deviceName, out string model, out int type);
            wiff.GetNumberOfDADChannels(1, device, out short channels);
            wiff.GetNumberOfDADScans(1, device, out int scans);
            Assert.Equal(("D1", 3, 3), (model, (int)channels, scans));
            ISpectrum spectrum = new Spectrum();
            // The range 0.1 to 0.2 matches the spectra at those RTs, so 2 scans are taken. Point 3
            // is 300 nm with y 4, the mean of 3 and 5, where the mass spectrum above is a sum.
            wiff.GetDADSpectrum(1, 0.1f, 0.2f, (Spectrum)spectrum, out int realTime, out int dadScans, out float start, out float end);
            spectrum.GetDataPoint(3, out double x, out double y);
            Assert.Equal((2, 0.1f, 0.2f, 3, 300.0, 4.0), (dadScans, start, end, spectrum.GetNumberOfDataPoints, x, y));
            // Sample 2 has no DADSample, and both counts come back as 0.
            wiff.GetNumberOfDADChannels(2, device, out channels);
            wiff.GetNumberOfDADScans(2, device, out scans);
            Assert.Equal((0, 0), ((int)channels, scans));
        }

        /// <summary>
        /// One ADC device with channel P. Its units are read back from the chromatogram's
        /// YAxisUnits, and its Y values from the fixture.
        /// </summary>
        [Fact]
        public void AdcGivesDeviceChannelsAndChannelData()
        {
            var wiff = Open();
            Assert.Equal(1, wiff.GetNumberOfADCDevices(1));
            wiff.GetADCDeviceInfo(1, 0, out int channels, out string deviceName, out string model, out int type);
            wiff.GetADCChannelInfo(1, 0, 0, out string channelName);
            IChromatogram chrom = new Chromatogram();
            wiff.GetADC(1, 0, 0, 0.0, (Chromatogram)chrom, out int all);
            chrom.GetData(out double[] xs, out double[] ys);
            Assert.Equal((1, "P", "bar", 1), (channels, channelName, chrom.YAxisUnits, all));
            Assert.Equal(new[] { 5.0, 6.0 }, ys);
            // Sample 2 has no ADCSample, so the device reports no channels.
            wiff.GetADCDeviceInfo(2, 0, out channels, out deviceName, out model, out type);
            Assert.Equal(0, channels);
        }

        [Fact]
        public void MassSpecMethodGivesDescriptionMethodXmlAndSampleInfoXml()
        {
            // Description comes from AcquisitionMethodName, MethodXML is the fixture string as
            // written, and the config string is the instrument name.
            var method = (IMSMethod)Open().GetMassSpecMethod(1);
            method.GetMassSpecConfigInfo(out int quads, out int model, out string config);
            Assert.Equal(("M1", "<Method/>", "I1"), (method.Description, method.MethodXML, config));
            // Attributes are written in single quotes. Custom fields come in fixture order,
            // followed by peaks named Peak0, Peak1 and so on, which carry peakName and
            // concentration.
            Assert.StartsWith("<?xml version='1.0' encoding='UTF-8'?><SampleInfo>", method.SampleInfoXML);
            Assert.Contains("<Item name='SampleName' value='S1'/>", method.SampleInfoXML);
            Assert.Contains("<Item name='Study' value='X7'/><Item name='Peak0' peakName='Caf' concentration='2.5'/>", method.SampleInfoXML);
            // Quotes, angle brackets and ampersands in values and names read back as they are.
            var items = XDocument.Parse(method.SampleInfoXML).Root.Elements().ToList();
            Assert.Equal(("O'Neil <5> & \"dry\"", "a<b>", "<Caf>"), ((string)items.Single(i => (string)i.Attribute("name") == "SampleComment").Attribute("value"),
                (string)items.Single(i => (string)i.Attribute("name") == "Note's").Attribute("value"), (string)items.Last().Attribute("peakName")));
        }
    }
}
