using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace empower2mcds.Tornero
{
#if DEBUG
    internal class TBase
#else
    /// <summary>
    /// Represents the TBase class of the empower2mcds application.
    /// </summary>
    internal class TBase
#endif
    {
        /// <summary>
        /// Adds the metadata.
        /// </summary>
        /// <param name="aMetadataList">a metadata list.</param>
        /// <param name="aKey">a key.</param>
        /// <param name="aValue">a value.</param>
        /// <param name="isTraceLog">if set to <c>true</c> [is trace log].</param>
        internal static void AddMetadata(ref List<TMetadata> aMetadataList, string aKey, dynamic aValue, bool isTraceLog = false)
        {
            if (aValue is Byte)
                aMetadataList.Add(new TTypedMetadata<byte>(aKey, (byte)Convert.ChangeType(aValue, typeof(byte)), isTraceLog));
            else if (aValue is Int32)
                aMetadataList.Add(new TTypedMetadata<int>(aKey, (int)Convert.ChangeType(aValue, typeof(int)), isTraceLog));
            else if (aValue is Single || aValue is Double)
                aMetadataList.Add(new TTypedMetadata<double>(aKey, (float)Convert.ChangeType(aValue, typeof(float)), isTraceLog));
            else if (aValue is float? || aValue is double?)
            {
                if (aValue == null)
                    return;
                aMetadataList.Add(new TTypedMetadata<float>(aKey, (float)Convert.ChangeType(aValue, typeof(float)), isTraceLog));
            }
            else
            {
                if (aValue == null)
                    return;
                aMetadataList.Add(new TTypedMetadata<string>(aKey, aValue.ToString(), isTraceLog));
            }
        }

        /// <summary>
        /// Gets the byte bool.
        /// </summary>
        /// <param name="aCond">if set to <c>true</c> [a cond].</param>
        /// <returns></returns>
        internal static byte GetByteBool(bool aCond)
        {
            return (aCond == true) ? (byte)1 : (byte)0;
        }

        /// <summary>
        /// Writes the header.
        /// </summary>
        /// <param name="aWriter">a writer.</param>
        internal static void WriteHeader(BinaryWriter aWriter)
        {
            aWriter.Write(4);
            byte[] buffer = new byte[12]
            {
        (byte) 'M',
        (byte) 1,
        (byte) 0,
        (byte) 0,
        (byte) 'E',
        (byte) 'm',
        (byte) 4,
        (byte) 4,
        (byte) 2,
        (byte) 2,
        (byte) 32,
        (byte) 34
            };
            aWriter.Write(buffer);
        }

        /// <summary>
        /// Writes the metadata.
        /// </summary>
        /// <param name="aMetadataList">a metadata list.</param>
        /// <param name="aWriter">a writer.</param>
        internal static void WriteMetadata(ref List<TMetadata> aMetadataList, BinaryWriter aWriter)
        {
            aWriter.Write(aMetadataList.Count);
            foreach (TMetadata metadata in aMetadataList)
                metadata.Write(aWriter);
        }

        /// <summary>
        /// Writes the string.
        /// </summary>
        /// <param name="aString">a string.</param>
        /// <param name="aWriter">a writer.</param>
        internal static void WriteString(string aString, BinaryWriter aWriter)
        {
            byte[] buffer = Encoding.UTF8.GetBytes(aString);
            aWriter.Write(buffer.Length);
            aWriter.Write(buffer);
        }

        /// <summary>
        /// Writes the bytes.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="aXData">a x data.</param>
        /// <param name="aYData">a y data.</param>
        /// <param name="aWriter">a writer.</param>
        /// <param name="aSizeof">a sizeof.</param>
        /// <exception cref="Exception"></exception>
        internal static void WriteBytes<T>(T[] aXData, T[] aYData, BinaryWriter aWriter, int aSizeof = 8)
        {
            if (aXData == null || aYData == null)
                throw new Exception("Fatal error");
            if (aXData.Length != aYData.Length)
                throw new Exception("Fatal error");
            aWriter.Write(aXData.Length);
            if (aXData.Length == 0)
                return;
            byte[] buffer = new byte[aXData.Length * aSizeof];
            Buffer.BlockCopy(aXData, 0, buffer, 0, buffer.Length);
            aWriter.Write(buffer);
            Buffer.BlockCopy(aYData, 0, buffer, 0, buffer.Length);
            aWriter.Write(buffer);
        }
    }
}
