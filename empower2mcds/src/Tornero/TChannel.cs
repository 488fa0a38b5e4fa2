using System;
using System.Collections.Generic;
using System.IO;
using MillenniumToolkit;

namespace empower2mcds.Tornero
{
#if DEBUG
    internal class TChannel
#else
    /// <summary>
    /// Represents the TChannel class of the empower2mcds application.
    /// </summary>
    internal class TChannel
#endif
    {
        /// <summary>
        /// The get centroid data
        /// </summary>
        internal static bool getCentroidData = false;

        /// <summary>
        /// Processes the specified a channel.
        /// </summary>
        /// <param name="aChannel">a channel.</param>
        /// <param name="aId">a identifier.</param>
        /// <param name="aWriter">a writer.</param>
        internal static void Process(Channel aChannel, int aId, BinaryWriter aWriter)
        {
            string name = aChannel.Get("Channel");
            int channelType = aChannel.Get("ChannelType");
            byte numType;
            if (channelType == 2)
            {
                TLogger.Debug(string.Format("... 1D channel {0}: {1}", aId, name));
                numType = (byte)2;
            }
            else if (channelType == 3 || channelType == 4)
            {
                TLogger.Debug(string.Format("2D channel ({0}): {1}", aId, name));
                numType = (byte)6;
            }
            else
            {
                TLogger.Warn("Skipping channel " + name + " (unsoported type)");
                return;
            }
            aWriter.Write(aId);
            TBase.WriteString(name, aWriter);
            TDataBlock headerBlock = new TDataBlock();
            headerBlock.StartStore(aWriter);
            headerBlock.EndStore(aWriter);
            aWriter.Write(numType);
            if (channelType == 2)
            {
                TChannel.WriteMetadata(aChannel, aWriter, (byte)2);
                TChannel1D.Process(aChannel, aWriter);
            }
            else if (channelType == 3)
            {
                TChannel.WriteMetadata(aChannel, aWriter, (byte)2);
                TChannel2D1D.Process(aChannel, aWriter, true, false);
            }
            else if (channelType == 4)
            {
                TChannel.WriteMetadata(aChannel, aWriter, getCentroidData);
                TChannel2D1D.Process(aChannel, aWriter, getCentroidData, true);
            }
            TDataBlock closingBlock = new TDataBlock();
            closingBlock.StartStore(aWriter);
            closingBlock.EndStore(aWriter);
        }

        /// <summary>
        /// Gets the fields.
        /// </summary>
        /// <returns></returns>
        internal static List<string> GetFields()
        {
            List<string> stringList = new List<string>();
            foreach (string field in new ChannelViewer().Fields)
                stringList.Add(field);
            return stringList;
        }

        /// <summary>
        /// Writes the metadata
        /// </summary>
        /// <param name="aChannel">a channel.</param>
        /// <param name="aWriter">a writer.</param>
        /// <param name="aIsCentroid">a centroid.</param>
        private static void WriteMetadata(Channel aChannel, BinaryWriter aWriter, bool aIsCentroid)
        {
            TChannel.WriteMetadata(aChannel, aWriter, TBase.GetByteBool(aIsCentroid));
        }

        /// <summary>
        /// Writes the metadata.
        /// </summary>
        /// <param name="aChannel">a channel.</param>
        /// <param name="aWriter">a writer.</param>
        /// <param name="aIsCentroidNum">a is centroid num.</param>
        private static void WriteMetadata(Channel aChannel, BinaryWriter aWriter, byte aIsCentroidNum = 2)
        {
            List<TMetadata> metadata = new List<TMetadata>();
            List<string> sequenceFields = TSequence.GetFields();
            List<string> injectionFields = TInjection.GetFields();
            foreach (string field in TChannel.GetFields())
            {
                if (!sequenceFields.Contains(field) && !injectionFields.Contains(field))
                {
                    dynamic value = aChannel.Get(field);
                    TBase.AddMetadata(ref metadata, field, value, false);
                }
            }
            if (aIsCentroidNum == 1)
                TBase.AddMetadata(ref metadata, "TorneroCentroid", aIsCentroidNum, false);
            TBase.WriteMetadata(ref metadata, aWriter);
            metadata.Clear();
        }
    }
}
