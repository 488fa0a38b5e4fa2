/*
 * Builds a list of typed metadata entries and writes them, along with a fixed header, strings and
 * paired X/Y arrays, to a BinaryWriter stream. AddMetadata picks a TTypedMetadata<T> from the
 * value's runtime type, and each entry logs itself when it is created. WriteMetadata then writes
 * the entry count followed by each entry. Variable-length items are preceded by a 32-bit length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Agilent.OpenLab.DataAnalysis.Api;

namespace openlab2mcds.Tornero
{
  #region Internal classes

  internal class TTypedMetadata<T> : TMetadata
  {
    public TTypedMetadata(string key, T value, bool isTraceLog = false) : base(key)
    {
      Value = value;
      // The type code is 1 for byte, 4 for int, 8 for double, and 0 for string or any other type.
      MetadataType = (byte)((Value is byte) ? 1 : (Value is int) ? 4 : (Value is double) ? 8 :
        (Value is string) ? 0 : 0);
      string format = "{0} [{1}]: {2}";
      if (isTraceLog)
      {
        TLogger.Trace(string.Format(format, Key, GetMetadataTypeName(), FromUtf8ToDefault(Value)));
      }
      else
      {
        TLogger.Debug(string.Format(format, Key, GetMetadataTypeName(), FromUtf8ToDefault(Value)));
      }
    }

    private string FromUtf8ToDefault(object aValue)
    {
      // Re-reads the UTF-8 bytes with the system default encoding; this only affects the log text,
      // not the stored value.
      string s = aValue as string;
      return (s != null) ? Encoding.Default.GetString(Encoding.UTF8.GetBytes(s)) : aValue.ToString();
    }
  }

  internal class TBase
  {
    internal static void AddMetadata(ref List<TMetadata> aMetadataList, string aKey, 
      object aValue, bool isTraceLog = false)
    {
      if (aValue is byte)
      {
        aMetadataList.Add(new TTypedMetadata<byte>(aKey, 
          (byte) Convert.ChangeType(aValue, typeof(byte)), isTraceLog));
      }
      else if (aValue is int)
      {
        aMetadataList.Add(new TTypedMetadata<int>(aKey,
          (int)Convert.ChangeType(aValue, typeof(int)), isTraceLog));
      }
      else if (aValue is double)
      {
        aMetadataList.Add(new TTypedMetadata<double>(aKey,
          (double)Convert.ChangeType(aValue, typeof(double)), isTraceLog));
      }
      else if (aValue is double?)
      {
        if (aValue == null)
          return;
        aMetadataList.Add(new TTypedMetadata<double>(aKey,
          (double)Convert.ChangeType(aValue, typeof(double)), isTraceLog));
      }
      else
      {
        // A null value matches none of the earlier type tests and reaches this branch, so it adds
        // no entry.
        if (aValue == null)
          return;
        aMetadataList.Add(new TTypedMetadata<string>(aKey, aValue.ToString(), isTraceLog));
      }
    }

    internal static byte GetByteBool(bool aCond)
    {
      return aCond ? (byte)1 : (byte)0;
    }

    internal static void WriteHeader(BinaryWriter aWriter)
    {
      aWriter.Write(4);
      aWriter.Write(new byte[12] { 0x4d, 1, 0, 0, 0x4f, 0x70, 4, 8, 2, 2, 0x20, 0x22 });
    }

    internal static void WriteMetadata(ref List<TMetadata> aMetadataList, BinaryWriter aWriter)
    {
      // The count comes first, so a reader knows how many entries follow; WriteNoMetadata writes
      // the same slot as zero.
      aWriter.Write(aMetadataList.Count);
      foreach (var md in aMetadataList)
      {
        md.Write(aWriter);
      }
    }

    internal static void WriteNoMetadata(BinaryWriter aWriter)
    {
      aWriter.Write(0);
    }

    internal static void WriteString(string aString, BinaryWriter aWriter)
    {
      var buf = Encoding.UTF8.GetBytes(aString);
      // The prefix is the UTF-8 byte count, not the character count; for example, "é" writes 2.
      aWriter.Write(buf.Length);
      aWriter.Write(buf);
    }

    internal static void WriteBytes<T>(T[] aXData, T[] aYData, BinaryWriter aWriter, int aSizeof = 8)
    {
      if ((aXData == null) || (aYData == null))
      {
        throw new Exception("Fatal error");
      }
      if (aXData.Length != aYData.Length)
      {
        throw new Exception("Fatal error");
      }
      aWriter.Write(aXData.Length);
      if (aXData.Length > 0)
      {
        // aSizeof must match the element size, for example 8 for double; three doubles give a
        // 24-byte buffer, and all X values are written before all Y values.
        byte[] buf = new byte[aXData.Length * aSizeof];
        Buffer.BlockCopy(aXData, 0, buf, 0, buf.Length);
        aWriter.Write(buf);
        Buffer.BlockCopy(aYData, 0, buf, 0, buf.Length);
        aWriter.Write(buf);
      }
    }
  }

  #endregion
}
