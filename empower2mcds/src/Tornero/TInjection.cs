/*
 * Exports one injection to its own binary .tornero file and returns a status code. Process reads
 * the identifying fields, builds the destination path and stops if the file exists and overwriting
 * is off. Otherwise it writes, in this order: a header, the caller's metadata, a one-row sequence
 * section with the sample set metadata, the injection record with its channels (written only when
 * a search by InjectionId finds exactly one injection), then calibration and raw blocks. Any
 * exception deletes the partial file and returns a general error. GetFields lists the injection
 * field names, and WriteMetadata uses them for the injection metadata.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;
using MillenniumToolkit;

namespace empower2mcds.Tornero
{
    /// <summary>
    /// Writes one injection to its own .tornero file: header, file metadata, sample-set row, then
    /// injection metadata and channel traces, followed by calibration and raw blocks.
    /// </summary>
    internal class TInjection
    {
        internal static int Process(MillenniumToolkit.Injection aInjection, int aIdx,
            string aInjectionsDirectory, List<TMetadata> aTorneroMD, ref List<string> aProcessedList)
        {
            // Stays 0 on success; only the outer catch changes it, while the file-exists case
            // returns its own code directly.
            int output = 0;
            int injectionId = 0;
            int injection = 0;
            string vial = "Unknonw";
            string sample = "Unknown";
            string sampleSetName = "";
            // The reads run in order, so one failure leaves every later variable at its default;
            // if reading "Vial" throws, sample stays "Unknown" and sampleSetName stays empty.
            try
            {
                injectionId = aInjection.Get("InjectionId");
                injection = aInjection.Get("Injection");
                vial = aInjection.Get("Vial");
                sample = aInjection.Get("SampleName");
                sampleSetName = aInjection.Get("SampleSetName");
            }
            catch { } // in the case of non-configured fields

            // With sample "Blank", injection 2 and vial "1", this gives "Blank|2|1"; it is used
            // for logging and as the record header.
            string inj_str = string.Format("{0}|{1}|{2}", sample, injection, vial);

            TLogger.Info(string.Format("Injection {0} ({1})", aIdx, inj_str));

            // Construct an uniform name
            string filename = TFileSystem.GetValidFilename(string.Format("{0}_{1}__{2}.tornero", sample,
                injection, injectionId));
            // The name follows the pattern sample_injection__injectionId, so those values with id
            // 17 give "Blank_2__17.tornero" before GetValidFilename handles it; the id keeps names
            // distinct when sample and injection repeat.
            string dest = Path.Combine(aInjectionsDirectory, filename);
            TLogger.Info("Exporting injection data to '" + dest + "' ...");
            // When the file exists and Overwrite is off, the existing file is left untouched and
            // dest is not added to the processed list.
            if (File.Exists(dest) && !TOptions.Overwrite)
            {
                TLogger.Error("File '" + dest + "' already exists and overwriting is not allowed.");
                return (int)TReturnCodes.eFileExists;
            }

            try
            {
                // FileMode.Create truncates an existing file, so when overwriting is allowed the
                // old content is replaced rather than appended to.
                using (BinaryWriter writer = new BinaryWriter(File.Open(dest, FileMode.Create)))
                {
                    // The order of the writes below defines the file layout, so reordering them
                    // changes the format.
                    TBase.WriteHeader(writer);

                    TDataBlock hdrblock = new TDataBlock();
                    // Nothing is written between StartStore and EndStore, so this block carries no
                    // payload but keeps its position in the layout.
                    hdrblock.StartStore(writer);

                    hdrblock.EndStore(writer);

                    TBase.WriteMetadata(ref aTorneroMD, writer);

                    // Start SeqRow
                    writer.Write(1); // Index
                    // Index and count are both 1 because each file holds exactly one sequence row.
                    writer.Write(1); // Count

                    // Write sample set name
                    TBase.WriteString(sampleSetName, writer);

                    TDataBlock sampleblock = new TDataBlock();
                    sampleblock.StartStore(writer);

                    sampleblock.EndStore(writer);

                    // An empty sampleSetName, for example after a failed field read, yields an
                    // empty list and an empty metadata section; a failed lookup throws and ends in
                    // the outer catch.
                    List<TMetadata> sampleMD = TSequence.GetMetadata(sampleSetName);
                    TBase.WriteMetadata(ref sampleMD, writer);

                    // 2nd Channel Level
                    writer.Write(1); // Second level count

                    // The search matches the InjectionId read above, which is 0 if that read
                    // failed.
                    InjectionViewer viewer = new InjectionViewer();
                    viewer.Criteria = mtkCriteria.mtkSearch;
                    MillenniumToolkit.SearchFields fields = viewer.SearchFields;

                    MillenniumToolkit.SearchField field = new MillenniumToolkit.SearchField();
                    field.Operator = mtkOperator.mtkEQ;
                    field.Condition = injectionId.ToString();
                    field.Name = "InjectionId";
                    field.Type = mtkFieldType.mtkInjection;

                    fields.Add(field);

                    MillenniumToolkit.Injections injections = null;

                    // The loop counts i down through 2, 1 and 0, giving three attempts; it sleeps
                    // one second after each failure except the last, and a successful fetch breaks
                    // out at once.
                    for (int i = 2; i >= 0; i--)
                    {
                        try
                        {
                            injections = viewer.Fetch();
                            break;
                        }
                        catch (Exception exc)
                        {
                            TLogger.Error(exc.Message);
                            if (i > 0)
                            {
                                TLogger.Warn("Trying to repeat fetch");
                                Thread.Sleep(1000);
                            }
                        }
                    }

                    // After three failed attempts this exception reaches the outer catch, which
                    // deletes the partial file.
                    if (injections == null)
                        throw new Exception("Failed fetch");

                    // The record is written only for exactly one match; with zero or several
                    // matches the file goes straight on to the calibration and raw blocks.
                    if (injections.Count == 1)
                    {
                        // Write mandatory workflow type
                        writer.Write(1); // saMinMass

                        // Record Header
                        TBase.WriteString(inj_str, writer);

                        TDataBlock injblock = new TDataBlock();
                        injblock.StartStore(writer);

                        injblock.EndStore(writer);

                        // Write Injection metadata
                        WriteMetadata(aInjection, writer);

                        //------------------------------------------------------------------------
                        //
                        // Channel Traces
                        //
                        //------------------------------------------------------------------------

                        object obj = aInjection.Get("InjectionId");

                        // The same search as above, but typed as a channel search, finds the
                        // channels that belong to this injection.
                        ChannelViewer chviewer = new ChannelViewer();
                        chviewer.Criteria = mtkCriteria.mtkSearch;
                        MillenniumToolkit.SearchFields chfields = chviewer.SearchFields;

                        MillenniumToolkit.SearchField chfield = new MillenniumToolkit.SearchField();
                        chfield.Operator = mtkOperator.mtkEQ;
                        chfield.Condition = obj.ToString();
                        chfield.Name = "InjectionId";
                        chfield.Type = mtkFieldType.mtkChannel;

                        chfields.Add(chfield);

                        MillenniumToolkit.Channels channels = null;

                        // The same three-attempt retry as the injection fetch.
                        for (int i = 2; i >= 0; i--)
                        {
                            try
                            {
                                channels = chviewer.Fetch();
                                break;
                            }
                            catch (Exception exc)
                            {
                                TLogger.Error(exc.Message);
                                if (i > 0)
                                {
                                    TLogger.Warn("Trying to repeat fetch");
                                    Thread.Sleep(1000);
                                }
                            }
                        }

                        if (channels == null)
                            throw new Exception("Failed fetch");

                        // 3rd Channel Level

                        int count = channels.Count;

                        // This pass must skip exactly the channels the next loop skips, because
                        // its count is written before the records; a channel whose name read
                        // throws is counted here and also processed below.
                        foreach (MillenniumToolkit.Channel channel in channels) // Remove TMD channels if they are not supported
                        {
                            try
                            {
                                if (((string)channel.Get("Channel")).StartsWith("TMD"))
                                    count--;
                            }
                            catch { }
                        }

                        // The count comes before the records so a reader knows how many follow;
                        // four channels with one TMD channel write 3.
                        writer.Write(count);

                        int j = 0;
                        int k = 0;

                        // j counts every channel for the progress log, while k counts only written
                        // channels; channels A, TMD, B give j values 1, 2, 3 and k values 1, 2, so
                        // TChannel.Process gets indexes with no gaps.
                        foreach (MillenniumToolkit.Channel channel in channels)
                        {
                            TLogger.Info(string.Format("Channel {0} of {1}", ++j, channels.Count));

                            try
                            {
                                if (((string)channel.Get("Channel")).StartsWith("TMD"))
                                {
                                    TLogger.Warn("Unsupported TMD channel type.");
                                    continue;
                                }
                            }
                            catch { }
                            k++;
                            TChannel.Process(channel, k, writer);
                        }// Channel

                        // An empty block closes the channel section.
                        TDataBlock chblock = new TDataBlock();
                        chblock.StartStore(writer);

                        chblock.EndStore(writer);
                    }// Edge case for user created samples

                    // The calibration and raw blocks are written for every file, whether or not an
                    // injection record was written.
                    TDataBlock calibblock = new TDataBlock();
                    calibblock.StartStore(writer);

                    calibblock.EndStore(writer);

                    TDataBlock rawblock = new TDataBlock();
                    rawblock.StartStore(writer);

                    rawblock.EndStore(writer);
                }

                // Runs only after the writer is disposed and the file closed, so the list contains
                // only completed files.
                aProcessedList.Add(dest);

                TLogger.Info("Injection was successfully saved to '" + dest + "'.");
                TLogger.Interactive("\n");
            }
            catch
            {
                // Every failure ends here, including fetch failures and exceptions raised by the
                // channel or metadata writers; deleting the file leaves no truncated output.
                TLogger.Error("Injection contains unsupported data.");
                if (File.Exists(dest))
                    File.Delete(dest);
                output = (int)TReturnCodes.eGeneralError;
            }

            return output;
        }

        /// <summary>
        /// Copies the field names from a new InjectionViewer into a fresh list.
        /// </summary>
        internal static List<string> GetFields()
        {
            InjectionViewer viewer = new InjectionViewer();

            List<string> output = new List<string>();

            foreach (string field in viewer.Fields)
                output.Add(field);

            return output;
        }

        /// <summary>
        /// Writes each injection field that is not also a sample set field, so values already
        /// stored in the sequence row are not repeated; a field whose Get throws is skipped, and an
        /// empty list is still written.
        /// </summary>
        private static void WriteMetadata(MillenniumToolkit.Injection aInjection, BinaryWriter aWriter)
        {
            List<TMetadata> metadata = new List<TMetadata>();

            List<string> dontcopy = TSequence.GetFields();

            foreach (string str in GetFields())
            {
                if (!dontcopy.Contains(str))
                {
                    try
                    {
                        dynamic obj = aInjection.Get(str);

                        TBase.AddMetadata(ref metadata, str, obj);
                    }
                    catch
                    { }
                }
            }

            TBase.WriteMetadata(ref metadata, aWriter);

            metadata.Clear();
        }
    }
}
