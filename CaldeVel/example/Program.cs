/*
 * Opens one WIFF file through the CaldeVel interfaces and prints its contents to the console. A
 * single file object serves every call, and it is closed once the sample loop ends. Each sample is
 * walked in a fixed order: periods, experiments and mass ranges first, then chromatograms,
 * spectra, DAD, ADC channels and the MS method. Samples are counted from 1, while periods,
 * experiments, mass ranges, devices and channels are counted from 0. The two Points overloads turn
 * X/Y data into one text line.
 */
using System;
using System.Linq;
using CaldeVel;

namespace CaldeVelExample
{
    /// <summary>
    /// Example of the CaldeVel library: opens a WIFF file as a COM client would and prints, for
    /// each sample, its info, periods and experiments, chromatograms, spectra, DAD and ADC data
    /// and MS method. Usage: CaldeVelExample.exe [file] (default stubs/clearcore2/sample.wiff.json).
    /// </summary>
    class Program
    {
        /// <summary>
        /// Each value is paired with y at the same index, so y must be at least as long as x. For
        /// example, x [1, 2.5] and y [10, 20.1234] give "(1, 10) (2.5, 20.123)", because 0.###
        /// keeps at most three decimals.
        /// </summary>
        static string Points(double[] x, double[] y)
        {
            return String.Join(" ", x.Select((v, i) => String.Format("({0:0.###}, {1:0.###})", v, y[i])));
        }

        /// <summary>
        /// Copies the spectrum into two arrays so it can be formatted by the array overload.
        /// </summary>
        static string Points(ISpectrum spectrum)
        {
            var x = new double[spectrum.GetNumberOfDataPoints];
            var y = new double[x.Length];
            for(var i = 0; i < x.Length; i++)
                spectrum.GetDataPoint(i + 1, out x[i], out y[i]);
            return Points(x, y);
        }

        static void Main(string[] args)
        {
            // With no argument, the stub JSON path is opened, relative to the working directory.
            var path = args.Length > 0 ? args[0] : "stubs/clearcore2/sample.wiff.json";
            IWIFFFileControl control = new WIFFFileControl();
            IWIFFFile wiff = control.GetWiffFileObject(path, 1);
            Console.WriteLine("File {0}: {1} samples", wiff.WiffFilename, wiff.GetActualNumberOfSamples);
            // The loop includes GetActualNumberOfSamples itself, because sample numbers start at
            // 1.
            for(var s = 1; s <= wiff.GetActualNumberOfSamples; s++)
            {
                wiff.GetDABSInfo(s, out short methodID, out string sampleName, out string sampleID, out string vial,
                    out short rackNumber, out string rackID, out int acquisitionTime);
                Console.WriteLine();
                Console.WriteLine("Sample {0}: {1}", s, wiff.GetSampleName(s));
                Console.WriteLine("  DABS: method {0}, name '{1}', id '{2}', vial '{3}', rack {4} '{5}', acquired {6} s after 1970",
                    methodID, sampleName, sampleID, vial, rackNumber, rackID, acquisitionTime);

                // Periods start at 0 within each sample.
                for(var p = 0; p < wiff.GetActualNumberOfPeriods(s); p++)
                {
                    var cycles = wiff.GetActualNumberOfCycles(s, p);
                    Console.WriteLine("  Period {0}: {1} experiments, {2} cycles, last cycle at {3:0.###} s", p,
                        wiff.GetNumberOfExperiments(s, p), cycles, wiff.GetActualTimeFromPeriodAndCycle(s, p, 0, cycles - 1));
                    for(var e = 0; e < wiff.GetNumberOfExperiments(s, p); e++)
                    {
                        var exp = (IExperiment)wiff.GetExperimentObject(s, p, e);
                        wiff.GetSourceTypeTitleString(s, p, e, out string sourceType);
                        Console.WriteLine("    Experiment {0}: scan type {1}, polarity {2}, source '{3}', {4} mass ranges",
                            e, exp.ScanType, exp.Polarity, sourceType, exp.MassRangesCount);
                        for(var m = 0; m < exp.MassRangesCount; m++)
                        {
                            var transition = (ITransition)exp.GetMassRange(m);
                            var table = (IParamTable)transition.MassDepParamTbl;
                            // The mass-dependent parameter table is searched by the name "CE", and
                            // its start value is printed.
                            var ce = (ICEParam)table.FindParameter("CE", out short paramIdx);
                            Console.WriteLine("      Range {0}: Q1 {1:0.###}, Q3 {2:0.###}, {3} parameter(s), CE {4:0.###}",
                                m, transition.QstartMass, transition.QstepMass, transition.MassDepParamCount, ce.StartVal);
                        }
                    }
                }

                // One experiment index past the last gives the TIC of all experiments.
                var nExp = wiff.GetNumberOfExperiments(s, 0);
                // The loop runs one step past the last experiment, using period 0's experiment
                // count, so that the extra index yields the all-experiment TIC.
                for(var e = 0; e <= nExp; e++)
                {
                    var tic = new Chromatogram();
                    wiff.GetTIC(s, e, tic);
                    // Point 1 is the first point of the chromatogram.
                    tic.GetDataPoint(1, out double x, out double y);
                    Console.WriteLine("  {0}: {1} points, first ({2:0.###}, {3:0.###}) {4}", tic.Description,
                        tic.GetNumberOfDataPoints, x, y, tic.YAxisUnits);
                    // The extra index has a TIC but no BPC, so the loop stops before asking for
                    // one.
                    if(e == nExp)
                        break;
                    IChromatogram bpc = new Chromatogram();
                    // The object is declared through the interface for reading but passed to
                    // GetBPC as the Chromatogram class.
                    wiff.GetBPC(s, e, (Chromatogram)bpc);
                    bpc.GetData(out double[] xs, out double[] ys);
                    // GetData returns arrays counted from 0, so xs[0] and ys[0] are the first
                    // point.
                    Console.WriteLine("  {0}: {1} points, first ({2:0.###}, {3:0.###})", bpc.FullDescription, bpc.GetNumberOfDataPoints, xs[0], ys[0]);
                }

                for(var e = 0; e < nExp; e++)
                {
                    var spectrum = new Spectrum();
                    // Asks for the spectrum of period 0 between 3.0 and 9.0 s. The start and end
                    // that were actually used come back through the out parameters and are
                    // printed.
                    wiff.GetSpectrum(s, 0, e, 3.0f, 9.0f, spectrum, out int realTime, out int scans, out int actualPeriod,
                        out float actualStart, out float actualEnd);
                    // The later property and method calls go through the ISpectrum view of the
                    // same object.
                    ISpectrum ispectrum = spectrum;
                    ispectrum.CollisionEnergy(out double collisionEnergy);
                    ispectrum.ParentMZ(1, out double parentMZ);
                    Console.WriteLine("  Spectrum of experiment {0}, {1}-{2} s: '{3}', centroided {4}, step {5:G4}, CE {6}, parent {7}",
                        e, actualStart, actualEnd, ispectrum.DataTitle, ispectrum.IsCentroided, ispectrum.StepSize, collisionEnergy, parentMZ);
                    for(var m = 0; m < ispectrum.GetNumberOfMassRanges; m++)
                    {
                        ispectrum.GetQ1Mass(m, out double q1);
                        ispectrum.GetQ3Mass(m, out double q3);
                        Console.WriteLine("    Mass range {0}: Q1 {1:0.###}, Q3 {2:0.###}", m, q1, q3);
                    }
                    Console.WriteLine("    {0} points: {1}", ispectrum.GetNumberOfDataPoints, Points(ispectrum));
                }

                wiff.GetDADDeviceID(s, out int dadID);
                wiff.GetDADDeviceInfo(s, dadID, out string dadName, out string dadModel, out int dadType);
                wiff.GetNumberOfDADChannels(s, dadID, out short dadChannels);
                wiff.GetNumberOfDADScans(s, dadID, out int dadScans);
                Console.WriteLine("  DAD {0}: '{1}' model '{2}' type {3}, {4} channels, {5} scans", dadID, dadName, dadModel, dadType, dadChannels, dadScans);
                // A DAD spectrum is only requested when the device reports at least one scan.
                if(dadScans > 0)
                {
                    var dadSpectrum = new Spectrum();
                    wiff.GetDADSpectrum(s, 0.15f, 0.25f, dadSpectrum, out int dadRealTime, out int dadNumberOfScans,
                        out float dadStart, out float dadEnd);
                    Console.WriteLine("    {0} ({1} scans, {2}-{3}): {4}", dadSpectrum.DataTitle, dadNumberOfScans, dadStart, dadEnd, Points(dadSpectrum));
                }

                for(var d = 0; d < wiff.GetNumberOfADCDevices(s); d++)
                {
                    wiff.GetADCDeviceInfo(s, d, out int adcChannels, out string adcName, out string adcModel, out int adcType);
                    Console.WriteLine("  ADC {0}: '{1}' model '{2}' type {3}, {4} channels", d, adcName, adcModel, adcType, adcChannels);
                    // The channel count comes from GetADCDeviceInfo, so each channel of device d
                    // is visited once.
                    for(var c = 0; c < adcChannels; c++)
                    {
                        wiff.GetADCChannelInfo(s, d, c, out string channelName);
                        var chrom = new Chromatogram();
                        wiff.GetADC(s, d, c, 0.0, chrom, out int allData);
                        chrom.GetData(out double[] xs, out double[] ys);
                        Console.WriteLine("    Channel {0} '{1}' ({2}): {3}", c, channelName, chrom.YAxisUnits, Points(xs, ys));
                    }
                }

                // The method object is cast to IMSMethod to reach its configuration, description
                // and XML.
                var method = (IMSMethod)wiff.GetMassSpecMethod(s);
                method.GetMassSpecConfigInfo(out int numQuads, out int model, out string configVer);
                Console.WriteLine("  MS method '{0}' (config '{1}')", method.Description, configVer);
                Console.WriteLine("    Method XML: {0}", method.MethodXML);
                Console.WriteLine("    Sample info XML: {0}", method.SampleInfoXML);
            }
            // Closes the file after every sample has been printed.
            wiff.CloseWiffFile();
        }
    }
}
