/*
 * Static helpers that gather typed key/value metadata entries into a caller's list, then write a
 * binary stream with a BinaryWriter. AddMetadata, GetStructuredSpectrumMetadata and
 * GetMetadataFromAxis only append TTypedMetadata entries to the list. The Write methods emit the
 * header, a count-prefixed metadata block, length-prefixed UTF-8 strings and paired X/Y arrays.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using Thermo.Chromeleon.Sdk.Interfaces.RawData;

namespace chromeleon2mcds.Tornero
{
    internal class TBase
    {
        /// <summary>
        /// The boxed value's type is tested in order: byte, int, then double. Any other non-null
        /// value is stored as its ToString text, so a long 5 becomes the string "5". A null value
        /// adds nothing.
        /// </summary>
        internal static void AddMetadata(ref List<TMetadata> aMetadataList, string aKey, object aValue, bool isTraceLog = false)
        {
            if (aValue is byte) {
                aMetadataList.Add(new TTypedMetadata<byte>(aKey, (byte)Convert.ChangeType(aValue, typeof(byte)), isTraceLog));
            }
            else if (aValue is int) {
                aMetadataList.Add(new TTypedMetadata<int>(aKey, (int)Convert.ChangeType(aValue, typeof(int)), isTraceLog));
            }
            else if (aValue is double) {
                aMetadataList.Add(new TTypedMetadata<double>(aKey, (double)Convert.ChangeType(aValue, typeof(double)), isTraceLog));
            }
            else if (aValue is double?) {
                if (aValue != null) {
                    aMetadataList.Add(new TTypedMetadata<double>(aKey, (double)Convert.ChangeType(aValue, typeof(double)), isTraceLog));
                }
            }
            else if (aValue != null) {
                aMetadataList.Add(new TTypedMetadata<String>(aKey, aValue.ToString(), isTraceLog));
            }
        }

        /// <summary>
        /// Keys are "label.name", so label "Scan" and item "RT" give "Scan.RT". A numeric item adds
        /// two entries, the double and "Scan.RT.Digits". A non-numeric item adds one string entry.
        /// </summary>
        internal static void GetStructuredSpectrumMetadata(string aLabel, IEnumerable<IMetadataItem> aStructuredSpectrumMetadata,
                                                                ref List<TMetadata> aMetadataList, bool isTraceLog = false)
        {
            foreach (var lmetadata in aStructuredSpectrumMetadata) {
                double? lNullableDoubleValue = lmetadata.NumericValue;
                if (!lNullableDoubleValue.HasValue) {
                    aMetadataList.Add(new TTypedMetadata<String>(aLabel + "." + lmetadata.Name, lmetadata.StringValue, isTraceLog));
                }
                else {
                    aMetadataList.Add(new TTypedMetadata<double>(aLabel + "." + lmetadata.Name, lNullableDoubleValue.Value, isTraceLog));
                    aMetadataList.Add(new TTypedMetadata<int>(aLabel + "." + lmetadata.Name + ".Digits", lmetadata.Digits, isTraceLog));
                }
            }
        }

        /// <summary>
        /// Appends four entries in a fixed order: Max, Min, Quantity, Unit.
        /// </summary>
        internal static void GetMetadataFromAxis(string aAxisName, IAxis aAxis, ref List<TMetadata> aMetadataList, bool isTraceLog = false)
        {
            aMetadataList.Add(new TTypedMetadata<double>(aAxisName + ".Max", aAxis.Max, isTraceLog));
            aMetadataList.Add(new TTypedMetadata<double>(aAxisName + ".Min", aAxis.Min, isTraceLog));
            aMetadataList.Add(new TTypedMetadata<String>(aAxisName + ".Quantity", aAxis.Quantity, isTraceLog));
            aMetadataList.Add(new TTypedMetadata<String>(aAxisName + ".Unit", aAxis.Unit, isTraceLog));
        }

        internal static byte GetByteBool(bool aCond) => (byte)(aCond ? 1 : 0);

        internal static void WriteHeader(BinaryWriter aWriter)
        {
            // The int is written as four little-endian bytes, so the whole header is 16 bytes.
            aWriter.Write(4);
            aWriter.Write(new byte[12] { 77, 01, 00, 00, 67, 104, 4, 8, 2, 2, 32, 34 });
        }

        internal static void WriteMetadata(ref List<TMetadata> aMetadataList, BinaryWriter aWriter)
        {
            // The count comes first, so a reader can tell how many entries follow. Each entry then
            // writes its own bytes.
            aWriter.Write(aMetadataList.Count);
            foreach (TMetadata lmetadata in aMetadataList) {
                lmetadata.Write(aWriter);
            }
        }

        internal static void WriteNoMetadata(BinaryWriter aWriter)
        {
            // Gives the same bytes as an empty metadata list.
            aWriter.Write(0);
        }

        internal static void WriteString(String aString, BinaryWriter aWriter)
        {
            byte[] lBytes = Encoding.UTF8.GetBytes(aString);
            // The prefix is the byte length, not the character length, so "µ" writes 2.
            aWriter.Write(lBytes.Length);
            aWriter.Write(lBytes);
        }

        /// <summary>
        /// aSizeof must be the byte size of T, with the default of 8 suited to double. Null or
        /// unequal arrays throw before anything is written.
        /// </summary>
        internal static void WriteBytes<T>(T[] aXData, T[] aYData, BinaryWriter aWriter, int aSizeof = 8)
        {
            if (aXData == null || aYData == null) {
                throw new System.Exception("Fatal error");
            }
            if (aXData.Length != aYData.Length) {
                throw new System.Exception("Fatal error");
            }
            aWriter.Write(aXData.Length);
            if (aXData.Length == 0) {
                return;
            }
            // For 3 doubles this writes count 3, then 24 bytes of X and 24 bytes of Y. One buffer
            // is reused for both arrays.
            byte[] lByteArray = new byte[aXData.Length * aSizeof];
            Buffer.BlockCopy(aXData, 0, lByteArray, 0, lByteArray.Length);
            aWriter.Write(lByteArray);
            Buffer.BlockCopy(aYData, 0, lByteArray, 0, lByteArray.Length);
            aWriter.Write(lByteArray);
        }


    } // class TBase

} // end of namespace chromeleon2mcds
