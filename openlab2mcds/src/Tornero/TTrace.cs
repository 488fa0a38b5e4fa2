/*
 * Writes one instrument trace as a record on a binary stream. The record holds a header and trace
 * metadata, then the trace's signal fetched from the data-access API service, its axis metadata
 * and its X and Y points. Process has no catch, so any failure propagates to the caller with the
 * record partly written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Agilent.OpenLab.Framework.DataAccess;

namespace openlab2mcds.Tornero
{
    internal class TTrace
    {
        /// <summary>
        /// Unlike the channel writers, the type character here comes from TMCDSDataType, and the
        /// points go through TBase.WriteBytes instead of being copied by hand.
        /// </summary>
        internal static void Process(
            OLInstrumentTrace aTrace,
            int aId,
            BinaryWriter aWriter,
            string aInjectionId,
            string aLocation)
        {
            aWriter.Write(aId);
            TBase.WriteString(aTrace.Name, aWriter);

            var lChannelDataBlock = new TDataBlock();
            lChannelDataBlock.StartStore(aWriter);
            lChannelDataBlock.EndStore(aWriter);

            aWriter.Write((char)TMCDSDataType.Types.PARAMDOUBLE);

            WriteMetadata(aTrace, aWriter);

            var lDataTiming = new TTiming("Trace data", true);

            var service = TOpenlabInstance.GetDAApiService();

            // GetAwaiter().GetResult() blocks until the fetch completes, so the timing around it
            // measures the API round trip.
            var signalData = service.GetSignalDataAsync(aInjectionId, aTrace.Id, aLocation).GetAwaiter().GetResult();
            var lValues = signalData.yValues;

            // The point count comes from the Y values, so they must be non-null here.
            var lLength = lValues.Count;

            lDataTiming.StopAndLog();

            TLogger.Debug(string.Format(" - Trace: {0} points", lLength));

            double[] lXValues;
            if (signalData.xValues == null)
            {

                double origin = signalData.Origin; // Start
                double distance = signalData.Distance; // Every
                bool isEquidistant = signalData.IsEquidistant;
                if (lValues?.Count > 0)
                {

                    if (isEquidistant)
                    {
                        // Equidistant value not contain X value, only origin(X:min) and distance, Number of Values
                        // Calculate the X value using origin and distance
                        List<double> xValues = new List<double> { origin };

                        // X is built by repeated addition: origin 0, distance 0.5 and three values
                        // give 0, 0.5 and 1.
                        for (int i = 1; i < lValues.Count; i++)
                        {
                            xValues.Add(xValues.ElementAt(i - 1) + distance);
                        }
                        lXValues = xValues.ToArray();
                    }
                    else
                    {
                        lXValues = signalData.xValues?.ToArray();
                    }
                }
                else
                {
                    lXValues = new double[0];
                }
            }
            else
            {
                // Not equidistant value like
                lXValues = signalData.xValues.ToArray();
            }

            // Only the first lLength X values are copied, so lXValues must have at least as many
            // entries as Y, or ElementAt throws.
            var lXData = new double[lLength];
            var lYData = new double[lLength];

            for (int lIndex = 0; lIndex < lLength; lIndex++)
            {

                lXData[lIndex] = lXValues.ElementAt(lIndex);
                lYData[lIndex] = lValues.ElementAt(lIndex);
            }

            // Axis labels and units are written between the trace metadata and the points.
            WriteMetadata(signalData, aWriter);

            TBase.WriteBytes(lXData, lYData, aWriter, 8);

            var lEODataBlock = new TDataBlock();
            lEODataBlock.StartStore(aWriter);
            lEODataBlock.EndStore(aWriter);
        }

        private static void WriteMetadata(OLInstrumentTrace aTrace, BinaryWriter aWriter)
        {
            var lMetadataList = new List<TMetadata>();

            // The timing covers only building the list, not writing it.
            var lMetadataTiming = new TTiming("Trace Metadata", true);

            TBase.AddMetadata(ref lMetadataList, "TORNERO.Type", "Trace", false);

            TBase.AddMetadata(ref lMetadataList, "Description", aTrace.Description, false);

            TBase.AddMetadata(ref lMetadataList, "Detector.ChannelName", aTrace.Detector?.ChannelName, false);
            TBase.AddMetadata(ref lMetadataList, "Detector.Type", aTrace.Detector?.DetectorTypeDto, false);
            TBase.AddMetadata(ref lMetadataList, "Detector.SerialNumber", aTrace.Detector?.InstrumentModuleDto?.SerialNumber, false);

            lMetadataTiming.StopAndLog();

            TBase.WriteMetadata(ref lMetadataList, aWriter);
            lMetadataList.Clear();
        }


        private static void WriteMetadata(
            OLSignalData aTraceData,
            BinaryWriter aWriter)
        {
            var lMetadataList = new List<TMetadata>();

            var lMetadataTiming = new TTiming("Trace Data Metadata", true);

            TBase.AddMetadata(ref lMetadataList, "XAxis.Label", aTraceData.xUnit, false);
            TBase.AddMetadata(ref lMetadataList, "XAxis.Unit", aTraceData.xUnit, false);
            TBase.AddMetadata(ref lMetadataList, "YAxis.Label", aTraceData.yLabel, false);
            TBase.AddMetadata(ref lMetadataList, "YAxis.Unit", aTraceData.yLabel, false);

            lMetadataTiming.StopAndLog();

            TBase.WriteMetadata(ref lMetadataList, aWriter);
            lMetadataList.Clear();
        }
    }
}
