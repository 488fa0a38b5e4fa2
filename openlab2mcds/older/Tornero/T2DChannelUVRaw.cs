/*
 * Exports the UV-Vis signals of one raw injection file as channel records on a BinaryWriter.
 * GetUVChannelsCount and Process each open the file themselves and walk the same Signals list,
 * keeping only UvVis detectors, so a count taken first matches the channels Process writes if the
 * file has not changed in between. Each channel record holds an id, the channel name, an empty
 * data block pair, a marker char, signal metadata, the spectra count, the spectra themselves and a
 * closing data block pair. Process keeps the stream position after each whole channel, so that a
 * failure can cut the stream back to it and write a placeholder channel instead.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Agilent.OpenLab.RawData;
using Agilent.OpenLab.Framework.DataAccess.CoreTypes;
using System.Linq;

/*
 * Agilent.OpenLab.RawData
 * Agilent.OpenLab.Framework.DataAccess.CoreTypes
 * 
 * 
 */

namespace openlab2mcds.Tornero
{
    class T2DChannelUVRaw
    {
        /// <summary>
        /// Returns how many signals have the UvVis detector type. Any exception, such as a missing
        /// or unreadable file, is logged and turns the result into 0, even if some signals had
        /// already been counted.
        /// </summary>
        internal static int GetUVChannelsCount(string aInjectionPath)
        {
            int lResult = 0;
            try
            {  
                using (FileStream lFileStream = File.OpenRead(aInjectionPath))
                using (RawDataReader lRawDataReader = new RawDataReader(lFileStream)) {
                    foreach (var lSignal in lRawDataReader.Signals)
                    {
                        if (lSignal.DetectorType == SpectraDetectorType.UvVis)
                            lResult++;
                    }
                }
            }
            catch (Exception lException) { 
                TLogger.Error(lException.Message);
                lResult = 0;
            }
            return lResult;
        }

        /// <summary>
        /// aChannelIdx is the id before the first channel to write, and it is pre-incremented for
        /// each channel, so with 2 passed in the channels get ids 3, 4 and so on. Because it is
        /// passed by value, the caller never sees the new ids. aChannelCount only feeds the log
        /// line. Returns false after any exception and true otherwise.
        /// </summary>
        internal static bool Process(int aChannelIdx, int aChannelCount, string aInjectionPath, BinaryWriter aWriter)
        {
            // The stream position after the last channel written whole.
            long lWrittenPosition = aWriter.BaseStream.Position;
            try
            {
                using (FileStream lFileStream = File.OpenRead(aInjectionPath))
                using (RawDataReader lRawDataReader = new RawDataReader(lFileStream))
                {
                    foreach (var lSignal in lRawDataReader.Signals)
                    {
                        if (lSignal.DetectorType != SpectraDetectorType.UvVis)
                        {
                            continue;
                        }
                            
                        // The trace id is kept because ReadSpectraData needs it below to fetch
                        // this signal's spectra.
                        var  lTraceId = lSignal.TraceId;
                        
                        TLogger.Info(string.Format("Channel {0} (DAD) of {1}", ++aChannelIdx, aChannelCount));

                        //Format:
                        // - Id
                        // - Name
                        // - Data Block
                        // - Data Channel
                        
                        aWriter.Write(aChannelIdx);     
                        TBase.WriteString(lSignal.ChannelName, aWriter);

                        var lDataBlock = new TDataBlock();
                        // StartStore and EndStore run back to back with nothing written between
                        // them, so the record carries an empty data block here, in the same place
                        // TTrace puts one.
                        lDataBlock.StartStore(aWriter);

                        lDataBlock.EndStore(aWriter);

                        aWriter.Write('\u0004');
                            
                        //Metadata
                        WriteMetadata(lSignal, aWriter);
                         
                        var spectraData = lRawDataReader.ReadSpectraData(lTraceId);
                        // The count is written before the spectra so a reader knows how many
                        // spectrum entries follow. When it is zero, nothing else follows until the
                        // closing block.
                        var lNumberOfSpectra = spectraData.Data.Count();

                        aWriter.Write(lNumberOfSpectra);

                        TLogger.Info(string.Format(" - Spectra size: {0}", lNumberOfSpectra));

                        //Progress
                        TLogger.Interactive(" - Processing: ");

                        if (lNumberOfSpectra > 0)
                        {
                            for (var k = 0; k < lNumberOfSpectra; k++)
                            {
                                // Integer percentage: with 3 spectra, k = 0, 1, 2 gives 33, 66 and
                                // 100, so the last spectrum shows 100%.
                                var lProgress = (100 * (k + 1)) / lNumberOfSpectra;
                                TLogger.ReplaceLine(string.Format(" - Processing: {0,3:D}%    ", lProgress));

                                var lSpectrumData = spectraData.Data.ElementAt(k);

                                // Spectrum numbers are 1-based and restart for each channel.
                                aWriter.Write(k + 1);
                                WriteMetadata(lSpectrumData, aWriter);

                                // Time is written as an 8-byte double, whatever its source type,
                                // right after the spectrum metadata that also holds it.
                                aWriter.Write((double)lSpectrumData.Time);

                                var lData = lSpectrumData.Data;

                                // A spectrum without data still gets its number, metadata and
                                // time, followed by a point count of 0 and no X or Y bytes, which
                                // reads the same as an empty spectrum.
                                if (lData == null)
                                {
                                    aWriter.Write(0);
                                    continue;
                                }
                                    
                                var lYData = lData.YValues;

                                //Format:
                                // - N points
                                // - X Values (XMin, XStep)
                                // - Y Values (YMin, YStep)
                                
                                double[] lXData;

                                // X values are empty when there are no Y values, rebuilt from XMin
                                // and XStep for equidistant data, and otherwise taken as stored.
                                if (lYData == null || lYData.Length <= 0)
                                    lXData = new double[0];
                                    
                                else if (lData is EquidistantData eData)
                                {
                                    // Equidistant X values are built by repeated addition: XMin
                                    // 200 and XStep 2 with 4 Y values give 200, 202, 204, 206.
                                    lXData = new double[lYData.Length];
                                    lXData[0] = eData.XMin;
                                    for (var i = 1; i < lYData.Length; i++)
                                    {
                                        lXData[i] = lXData[i - 1] + eData.XStep;
                                    }
                                }
                                else
                                {
                                    lXData = lData.XValues;
                                }

                                //Write
                                aWriter.Write(lYData.Length);
                                // With no points only the 0 count is written, and the loop moves
                                // on to the next spectrum.
                                if (lYData.Length <= 0)
                                {
                                    continue;
                                }

                                // Eight bytes per double, so 4 points give a 32-byte buffer that
                                // is reused for X and then Y. BlockCopy copies the raw in-memory
                                // bytes of the doubles, and X is always written before Y.
                                var lBuffer = new byte[lYData.Length * 8];
                                Buffer.BlockCopy(lXData, 0, lBuffer, 0, lBuffer.Length);
                                aWriter.Write(lBuffer);
                                Buffer.BlockCopy(lYData, 0, lBuffer, 0, lBuffer.Length);
                                aWriter.Write(lBuffer);
                            }

                            // Overwrites the progress text with blanks and then empties the line,
                            // so the next log output starts on a clean line.
                            TLogger.ReplaceLine("                                  ");
                            TLogger.ReplaceLine("");
                        }



                        //End
                        var lDataBlockEnd = new TDataBlock();
                        lDataBlockEnd.StartStore(aWriter);
                        lDataBlockEnd.EndStore(aWriter);
                        // Marks the end of a whole channel. The catch block truncates the stream
                        // back to this point.
                        lWrittenPosition = aWriter.BaseStream.Position;

                     }
                }
            }
                
            catch (Exception lException)
            {
                // On failure, a half-written channel is cut off and a placeholder channel named
                // "ERROR" with empty metadata and zero points is written. It carries the current
                // aChannelIdx, which is either the failed channel's id or the incoming id if no
                // channel had started.
                TLogger.Error(lException.Message);
                // Flush pushes buffered bytes into the stream before SetLength. The truncation
                // then removes any partly written channel, which requires a stream that supports
                // SetLength.
                aWriter.Flush();
                aWriter.BaseStream.SetLength(lWrittenPosition);

                //Not Data Available
                aWriter.Write(aChannelIdx);
                TBase.WriteString("ERROR", aWriter);
                var lDataBlockEnd = new TDataBlock();
                lDataBlockEnd.StartStore(aWriter);
                lDataBlockEnd.EndStore(aWriter);
                aWriter.Write('\u0004');
                // An empty metadata list is written so the placeholder keeps the layout of a real
                // channel. The 0 written after it sits where a real channel stores its spectra
                // count.
                var lMetadatas = new List<TMetadata>();
                TBase.WriteMetadata(ref lMetadatas, aWriter);
                lMetadatas.Clear();

                //Points count
                aWriter.Write(0);

                // Processing stops at the failed channel, so later UvVis signals in the file are
                // not written.
                return false;
            }
            return true;
        }

        //----------------------------------------
        // Local functions
        //----------------------------------------

        private static void WriteMetadata(ISpectrumData aSpectrumData, BinaryWriter aWriter)
        { 
            var lMetadatas = new List<TMetadata>();
            // Per-spectrum metadata: unit enums are stored as their ToString text, while Time and
            // TimeUnit are passed as they are.
            TBase.AddMetadata(ref lMetadatas, "Name", aSpectrumData.Name, true);
            TBase.AddMetadata(ref lMetadatas, "Description", aSpectrumData.Description, true);

            TBase.AddMetadata(ref lMetadatas, "XUnit", aSpectrumData.XUnit.ToString(), true);
            TBase.AddMetadata(ref lMetadatas, "YUnit", aSpectrumData.YUnit.ToString(), true);
            TBase.AddMetadata(ref lMetadatas, "Time", aSpectrumData.Time, true);
            TBase.AddMetadata(ref lMetadatas, "TimeUnit", aSpectrumData.TimeUnit, true);
            TBase.WriteMetadata(ref lMetadatas, aWriter);
            lMetadatas.Clear();
        }

        /// <summary>
        /// Signal-level metadata. "TORNERO.Type" = "Signal" tags the record, as "Trace" does in
        /// TTrace.
        /// </summary>
        private static void WriteMetadata(SignalMetadata aSignalMetadata, BinaryWriter aWriter)
        {
            var lMetadatas = new List<TMetadata>();
            TBase.AddMetadata(ref lMetadatas, "TORNERO.Type", "Signal");

            // Enum-valued fields are stored as text via ToString. The other fields are passed
            // through unchanged.
            TBase.AddMetadata(ref lMetadatas, "DetectorType", aSignalMetadata.DetectorType.ToString());
            TBase.AddMetadata(ref lMetadatas, "Description", aSignalMetadata.Description);
            TBase.AddMetadata(ref lMetadatas, "TypeOfSignal", aSignalMetadata.TypeOfSignal.ToString());
            TBase.AddMetadata(ref lMetadatas, "DeviceNumber", aSignalMetadata.DeviceNumber);
            TBase.AddMetadata(ref lMetadatas, "DeviceName", aSignalMetadata.DeviceName);
            TBase.AddMetadata(ref lMetadatas, "StartTime", aSignalMetadata.StartTime);

            TBase.AddMetadata(ref lMetadatas, "EndTime", aSignalMetadata.EndTime);
            
            TBase.AddMetadata(ref lMetadatas, "Min", aSignalMetadata.Min);
            TBase.AddMetadata(ref lMetadatas, "Max", aSignalMetadata.Max);
            TBase.AddMetadata(ref lMetadatas, "Units", aSignalMetadata.Units);
            TBase.AddMetadata(ref lMetadatas, "Slope", aSignalMetadata.Slope);
            TBase.AddMetadata(ref lMetadatas, "ScaleFactor", aSignalMetadata.ScaleFactor);
            TBase.AddMetadata(ref lMetadatas, "NumberOfRecords", aSignalMetadata.NumberOfRecords);
            TBase.AddMetadata(ref lMetadatas, "NumberOfValues", aSignalMetadata.NumberOfValues);
            TBase.AddMetadata(ref lMetadatas, "DataContentSequenceNumber", aSignalMetadata.DataContentSequenceNumber);
            TBase.AddMetadata(ref lMetadatas, "DataContentType", aSignalMetadata.DataContentType);
            TBase.AddMetadata(ref lMetadatas, "DataChannelDescription", aSignalMetadata.DataChannelDescription);
            TBase.AddMetadata(ref lMetadatas, "DataChannelName", aSignalMetadata.DataChannelName);
            TBase.WriteMetadata(ref lMetadatas, aWriter);
            lMetadatas.Clear();
        }
    }
}
