/*
 * Writes one spectrum record as its id, range metadata, retention time and then the paired x and y
 * values through TBase.WriteBytes. Process throws if the two arrays differ in length.
 * WriteMetadata turns a float array of ranges into six named metadata entries. When no usable
 * ranges are given, it still writes an empty metadata section, so the record layout stays the
 * same.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace empower2mcds.Tornero
{
    internal class TSpectrum
    {
        internal static void Process(int aId, float aRt, ref float[] aX, ref float[] aY, object aRanges,
            BinaryWriter aWriter)
        {
            // Checked before any write, so a mismatch leaves nothing for this spectrum in the
            // stream.
            if (aX.Length != aY.Length)
                throw new Exception("Fatal error");

            TLogger.Trace(string.Format("Spectra #{0}: @RT={1}, {2} points", aId, aRt, aX.Length));

            aWriter.Write(aId);
            WriteMetadata(aRanges, aWriter);
            aWriter.Write(aRt);
            TBase.WriteBytes(aX, aY, aWriter, 4); // raw Data
        }

        private static void WriteMetadata(object aRanges, BinaryWriter aWriter)
        {
            List<TMetadata> metadata = new List<TMetadata>();

            float[] array = aRanges as float[];

            // A ranges value that is not a float array, or has fewer than six elements, adds no
            // entries; any elements after the sixth are ignored.
            if (array != null)
            {
                if (array.Length >= 6)
                {
                    TBase.AddMetadata(ref metadata, "StartTime", array[0], true);
                    TBase.AddMetadata(ref metadata, "EndTime", array[1], true);
                    TBase.AddMetadata(ref metadata, "StartZ", array[2], true);
                    TBase.AddMetadata(ref metadata, "EndZ", array[3], true);
                    TBase.AddMetadata(ref metadata, "MinResponse", array[4], true);
                    TBase.AddMetadata(ref metadata, "MaxResponse", array[5], true);
                }
            }

            TBase.WriteMetadata(ref metadata, aWriter);

            metadata.Clear();
        }
    }
}
