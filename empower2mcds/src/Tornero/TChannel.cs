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
            string aName = aChannel.Get("Channel");
            int channelType = aChannel.Get("ChannelType");
            byte numType;
            if (channelType == 2)
            {
                TLogger.Debug(string.Format("... 1D channel {0}: {1}", aId, aName));
                numType = (byte)2;
            }
            else if (channelType == 3 || channelType == 4)
            {
                TLogger.Debug(string.Format("2D channel ({0}): {1}", aId, aName));
                numType = (byte)6;
            }
            else
            {
                TLogger.Warn("Skipping channel " + aName + " (unsoported type)");
                return;
            }
            aWriter.Write(aId);
            TBase.WriteString(aName, aWriter);
            TDataBlock aDataBlock1 = new TDataBlock();
            aDataBlock1.StartStore(aWriter);
            aDataBlock1.EndStore(aWriter);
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
            TDataBlock aDataBlock2 = new TDataBlock();
            aDataBlock2.StartStore(aWriter);
            aDataBlock2.EndStore(aWriter);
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
            List<TMetadata> aMetadataList = new List<TMetadata>();
            List<string> fields1 = TSequence.GetFields();
            List<string> fields2 = TInjection.GetFields();
            foreach (string index in TChannel.GetFields())
            {
                if (!fields1.Contains(index) && !fields2.Contains(index))
                {
                    dynamic aValue = aChannel.Get(index);
                    TBase.AddMetadata(ref aMetadataList, index, aValue, false);
                }
            }
            if (aIsCentroidNum == 1)
                TBase.AddMetadata(ref aMetadataList, "TorneroCentroid", aIsCentroidNum, false);
            TBase.WriteMetadata(ref aMetadataList, aWriter);
            aMetadataList.Clear();
        }
    }
}
