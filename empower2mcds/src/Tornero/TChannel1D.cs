/*
 * Reads one channel's chromatogram and writes it to a binary stream, first as metadata (time span
 * and response range), then as time/intensity points. The first Process loads data by channel id
 * and checks its shape, then hands the arrays to the second, which writes metadata before the
 * points.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MillenniumToolkit;

namespace empower2mcds.Tornero
{
    internal class TChannel1D
    {
        internal static void Process(Channel aChannel, BinaryWriter aWriter)
        {
            int chrId = aChannel.Get("ChannelId");

            // The Chrom object reads nothing until the channel id is added to its Ids.
            var chrom = new Chrom();
            chrom.Ids.Add(chrId);

            dynamic ranges = chrom.Ranges;
            // Index 0 and 1 give the time window read below; 4 and 5 give the response bounds
            // written as metadata, so fewer than six values is rejected.
            if (!(ranges is float[] && ranges.Length >= 6))
                throw new ApplicationException("Inconsistent data");

            var data = chrom.GetChrom(ranges[0], ranges[1]);
            if (data.Length < 2)
                throw new ApplicationException("Inconsistent data");

            // The first array holds times and the second the matching intensities.
            float[] time = data[0] as float[];
            float[] intensity = data[1] as float[];
            if (time == null || intensity == null)
                throw new ApplicationException("Inconsistent data");

            Process(ref time, ref intensity, ranges, aWriter);
        }

        internal static void Process(ref float[] time, ref float[] intensity, dynamic ranges, BinaryWriter aWriter)
        {
            // Each time needs exactly one intensity, because the points are written as pairs.
            if (time.Length != intensity.Length)
                throw new ApplicationException("Inconsistent data");
            TLogger.Debug(String.Format(" - Chromatogram: {0} points", time.Length));

            WriteMetadata(ranges, aWriter);
            TBase.WriteBytes(time, intensity, aWriter, 4);
        }

        private static void WriteMetadata(dynamic aRanges, BinaryWriter aWriter)
        {
            var metadata = new List<TMetadata>();
            float[] ranges = aRanges as float[];
            // Without a valid six-value range, the metadata block is still written, only empty.
            if (ranges != null && ranges.Length >= 6)
            {
                TBase.AddMetadata(ref metadata, "StartTime", ranges[0], true);
                TBase.AddMetadata(ref metadata, "EndTime", ranges[1], true);
                TBase.AddMetadata(ref metadata, "MinResponse", ranges[4], true);
                TBase.AddMetadata(ref metadata, "MaxResponse", ranges[5], true);
            }
            TBase.WriteMetadata(ref metadata, aWriter);
            metadata.Clear();
        }
    }
}
