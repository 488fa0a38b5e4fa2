/*
 * Exports one chromatogram channel to the binary writer. It writes an index and name header, an
 * empty size-prefixed block, a data-type marker and descriptive metadata. It then fetches the
 * signal synchronously from the data-access API service and writes its axis metadata, the paired
 * x/y points and a closing empty block. When the service returns no x values, equidistant signals
 * get x values rebuilt from origin and spacing. The x/y lists and x unit are stored in the
 * caller's map, keyed by chromatogram, so later channel writers can reuse them.
 */
using Agilent.OpenLab.Framework.DataAccess.CoreTypes;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace openlab2mcds.Tornero
{
    internal class TChromatogram
    {
        /// <summary>
        /// Holds the point lists and x unit of one exported chromatogram; the constructor stores
        /// the list references it is given.
        /// </summary>
        public class TChromatogramData
        {
            public List<double> XData { get; set; }
            public List<double> YData { get; set; }

            public string XUnit { get; set; }

            public TChromatogramData(List<double> aXdata, List<double> aYdata, string xUnit)
            {
                XData = aXdata;
                YData = aYdata;
                XUnit = xUnit;
            }
        }

        /// <summary>
        /// Everything goes to aWriter strictly in sequence, so moving a step changes the record
        /// layout. aChromMap.Add throws an ArgumentException if the same chromatogram object is
        /// already a key in the map.
        /// </summary>
        internal static void Process(OLChromatogram aChromatogram, int aId, BinaryWriter aWriter, string aInjectionId, string aLocation, ref Dictionary<OLChromatogram, TChromatogramData> aChromMap)
        {
            // start header
            aWriter.Write(aId);
            TBase.WriteString(aChromatogram.Name, aWriter);
            // start data block
            TDataBlock channelDataBlock = new TDataBlock();
            // StartStore followed at once by EndStore leaves a 4-byte size field holding 0, which
            // is an empty block.
            channelDataBlock.StartStore(aWriter);
            channelDataBlock.EndStore(aWriter);
            // data types
            aWriter.Write((char)TMCDSDataType.Types.PARAMDOUBLE);
            WriteMetadata(aChromatogram, aWriter);
            TTiming timing = new TTiming("Chromatogram Data", true);
            var apiService = TOpenlabInstance.GetDAApiService();
            // Blocks the calling thread until the asynchronous fetch finishes; a failure surfaces
            // from GetResult as the original exception.
            var chromData = apiService.GetSignalDataAsync(aInjectionId, aChromatogram.Id, aLocation).GetAwaiter().GetResult();
            List<double> xvalues;
            List<double> yvalues = chromData.yValues;
            // The point count comes from the y values alone and drives the copy loop below, so the
            // x list must have at least as many entries.
            int count = chromData.yValues.Count;
            string xunit = chromData.xUnit;
            timing.StopAndLog();
            TLogger.Debug($" - Chromatogram: {count} points");
            if (chromData.xValues == null)
            {
                double origin = chromData.Origin;
                double distance = chromData.Distance;
                if (yvalues?.Count > 0)
                {
                    if (chromData.IsEquidistant)
                    {
                        xvalues = new List<double> { origin };
                        for (int i = 1; i < yvalues.Count; i++)
                        {
                            // Each x is the previous one plus distance. For example, origin 0.5,
                            // distance 0.1 and 3 points give 0.5, 0.6 and 0.7.
                            xvalues.Add(xvalues.ElementAt(i - 1) + distance);
                        }
                    }
                    else
                    {
                        xvalues = chromData.xValues;
                    }
                }
                else
                {
                    // With no y points an empty x list is used, so the map entry below still gets
                    // a non-null list.
                    xvalues = new List<double>(0);
                }
            }
            else
            {
                xvalues = chromData.xValues;
            }
            double[] xdatapoints = new double[count];
            double[] ydatapoints = new double[count];
            for (int i = 0; i < count; i++)
            {
                xdatapoints[i] = xvalues.ElementAt(i);
                ydatapoints[i] = yvalues.ElementAt(i);
            }
            WriteMetadata(chromData, aWriter);
            // Both arrays go out in one call with an element size of 8 bytes, the size of a
            // double.
            TBase.WriteBytes<double>(xdatapoints, ydatapoints, aWriter, 8);
            TDataBlock dataBlock = new TDataBlock();
            dataBlock.StartStore(aWriter);
            dataBlock.EndStore(aWriter);
            aChromMap.Add(aChromatogram, new TChromatogramData(xvalues, yvalues, xunit));
        }
        private static void WriteMetadata(OLChromatogram aChromatogram, BinaryWriter aWriter)
        {
            List<TMetadata> list = new List<TMetadata>();
            TTiming timing = new TTiming("Chromatogram Metadata", true);
            TBase.AddMetadata(ref list, "TORNERO.Type", "Chromatogram", false);
            TBase.AddMetadata(ref list, "Description", aChromatogram.Description, false);
            TBase.AddMetadata(ref list, "Detector.Name", aChromatogram.Detector?.Name, false);
            TBase.AddMetadata(ref list, "Detector.ChannelName", aChromatogram.Detector?.ChannelName, false);
            TBase.AddMetadata(ref list, "Detector.Type", aChromatogram.Detector?.DetectorTypeDto, false);
            TBase.AddMetadata(ref list, "Detector.SerialNumber", aChromatogram.Detector?.InstrumentModuleDto?.SerialNumber, false);
            timing.StopAndLog();
            TBase.WriteMetadata(ref list, aWriter);
            list.Clear();
        }
        /// <summary>
        /// The label and unit entries take the same value on each axis: xUnit for x and yLabel for
        /// y.
        /// </summary>
        private static void WriteMetadata(OLSignalData aChromatogramData, BinaryWriter aWriter)
        {
            List<TMetadata> list = new List<TMetadata>();
            TTiming timing = new TTiming("Chromatogram Data Metadata", true);
            TBase.AddMetadata(ref list, "XAxis.Label", aChromatogramData.xUnit, false);
            TBase.AddMetadata(ref list, "XAxis.Unit", aChromatogramData.xUnit, false);
            TBase.AddMetadata(ref list, "YAxis.Label", aChromatogramData.yLabel, false);
            TBase.AddMetadata(ref list, "YAxis.Unit", aChromatogramData.yLabel, false);
            timing.StopAndLog();
            TBase.WriteMetadata(ref list, aWriter);
            list.Clear();
        }
    }
}
