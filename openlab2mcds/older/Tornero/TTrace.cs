using Agilent.OpenLab.DataAnalysis.Api;
using System;
using System.Collections.Generic;
using System.IO;



/*
 * Agilent.OpenLab.DataAnalysis.Api;
 * Agilent.OpenLab.DataAnalysis.Api.Client
 */

namespace openlab2mcds.Tornero
{
    class TTrace
    {
        /// <summary>
        /// aId is written exactly as given, with no increment.
        /// </summary>
        internal static void Process(IInstrumentTrace aTrace, int aId, BinaryWriter aWriter) {
            //Format:
            // - Id
            // - Name
            // - Data Block
            // - Data Channel
        
            aWriter.Write(aId);     
            TBase.WriteString(aTrace.Name, aWriter);

            var lDataBlock = new TDataBlock();
            lDataBlock.StartStore(aWriter);

            lDataBlock.EndStore(aWriter);

            aWriter.Write('\u0002');
            
            //Metadata
            WriteMetadata(aTrace, aWriter);

            //Read Data
            var lTiming = new TTiming("Trace data");
            // Fetching the data is timed on its own, separately from the metadata timings.
            var lTraceData = aTrace?.GetData();
            var lDataPoints = lTraceData?.DataPoints;
            lTiming.StopAndLog();
            
            //Points
            var lNumberOfPoints = lDataPoints.Count;
            TLogger.Debug(string.Format(" - Trace: {0} points", lNumberOfPoints));

            //Format:
            // - N points
            // - X Values (XMin, XStep)
            // - Y Values (YMin, YStep)
            
            var X = new double[lNumberOfPoints];
            // Both arrays are sized from Count and filled in enumeration order, so X[i] and Y[i]
            // always come from the same point.
            var Y = new double[lNumberOfPoints];

            var lCount = 0;

            //Fill
            foreach (var lPoint in lDataPoints)
            {
                X[lCount] = lPoint.X;
                Y[lCount] = lPoint.Y;
                lCount++;
            }
            
            // Axis metadata comes from the fetched trace data, so it is written only after the
            // data is read, but still before the point bytes.
            WriteMetadata(lTraceData, aWriter);

            //Write points
            TBase.WriteBytes(X, Y, aWriter);
            
            //End
            var lDataBlockEnd = new TDataBlock();
            lDataBlockEnd.StartStore(aWriter);
            lDataBlockEnd.EndStore(aWriter);
        }

        //-------------------------------
        // Local function
        //-------------------------------

        private static void WriteMetadata(IInstrumentTrace aTrace, BinaryWriter aWriter)
        {
            var lMetadatas = new List<TMetadata>();
            var lTiming = new TTiming("Trace Metadata");

            TBase.AddMetadata(ref lMetadatas, "TORNERO.Type", "Trace");
            
            TBase.AddMetadata(ref lMetadatas, "Description", aTrace.Description);

            //Detector
            TBase.AddMetadata(ref lMetadatas, "Detector.ChannelName", aTrace.Detector?.ChannelName);
            // When the trace has no detector, all three detector values are null.
            TBase.AddMetadata(ref lMetadatas, "Detector.Type", aTrace.Detector?.Type.ToString());
            TBase.AddMetadata(ref lMetadatas, "Detector.SerialNumber", aTrace.Detector?.SerialNumber);
            

            lTiming.StopAndLog();
            
            TBase.WriteMetadata(ref lMetadatas, aWriter);
            lMetadatas.Clear();
        }

        /// <summary>
        /// Axis metadata: labels are passed as they are, and units are stored as their ToString
        /// text.
        /// </summary>
        private static void WriteMetadata(IInstrumentTraceData aTraceData, BinaryWriter aWriter)
        {
            var lMetadatas = new List<TMetadata>();
            var lTiming = new TTiming("Chromatogram Data Metadata");
            
            //Axis
            TBase.AddMetadata(ref lMetadatas, "XAxis.Label", aTraceData.XAxis.Label);
            TBase.AddMetadata(ref lMetadatas, "XAxis.Unit", aTraceData.XAxis.Unit.ToString());
            TBase.AddMetadata(ref lMetadatas, "YAxis.Label", aTraceData.YAxis.Label);
            TBase.AddMetadata(ref lMetadatas, "YAxis.Unit", aTraceData.YAxis.Unit.ToString());

            lTiming.StopAndLog();
            
            TBase.WriteMetadata(ref lMetadatas, aWriter);
            lMetadatas.Clear();
        }
    }
}
