/*
 * Holds one metadata entry as a key, a type tag and a value, and serializes it to a binary stream.
 * The base class defaults to the string tag; the generic subclass picks the tag from its value's
 * runtime type and logs the entry on creation. Write emits the key, then the tag byte, then the
 * value encoded by that tag.
 */
using System;
using System.IO;
using System.Text;

using Thermo.Chromeleon.Sdk.Interfaces.Data;

namespace chromeleon2mcds.Tornero
{
    internal class TMetadata
    {
        protected string Key { get; }
        /// <summary>
        /// Publicly settable, so a caller may change the tag after construction; Write and
        /// GetMetadataTypeName read its current value.
        /// </summary>
        public byte MetadataType { get; set; }
        public dynamic Value { get; set; }

        public TMetadata(string key)
        {
            Key = key;
            MetadataType = (byte)HeaderValueTag.HeaderValueTagTypeString;
        }

        public void Write(BinaryWriter aWriter)
        {
            // Example: TTypedMetadata<int>("Count", 5) writes the key via TBase.WriteString, the
            // int tag byte, then 5 as a four-byte integer from BinaryWriter.
            TBase.WriteString(Key, aWriter);
            aWriter.Write(MetadataType);
            if (MetadataType == (byte)HeaderValueTag.HeaderValueTagTypeString)
            {
                TBase.WriteString((string)Convert.ChangeType(Value, typeof(string)), aWriter);
            }
            else if (MetadataType == (byte)HeaderValueTag.HeaderValueTagTypeUchar)
            {
                aWriter.Write((byte)Convert.ChangeType(Value, typeof(byte)));
            }
            else if (MetadataType == (byte)HeaderValueTag.HeaderValueTagTypeInt)
            {
                aWriter.Write((int)Convert.ChangeType(Value, typeof(int)));
            }
            else if (MetadataType == (byte)HeaderValueTag.HeaderValueTagTypeDouble)
            {
                aWriter.Write((double)Convert.ChangeType((double)Value, typeof(double)));
            }
            else
            {
                // Any other tag ends the write with an exception after the key and tag bytes are
                // already in the stream.
                throw new Exception("Faltal error (Metadata)");
            }
        }

        /// <summary>
        /// Used only for log text; any tag other than byte, int or double is named "string".
        /// </summary>
        protected string GetMetadataTypeName()
        {
            switch (MetadataType)
            {
                case (byte)HeaderValueTag.HeaderValueTagTypeUchar:
                    return "byte";

                case (byte)HeaderValueTag.HeaderValueTagTypeInt:
                    return "integer";

                case (byte)HeaderValueTag.HeaderValueTagTypeDouble:
                    return "double";

                default:
                    return "string";
            }
        }
    }

    internal class TTypedMetadata<T> : TMetadata
    {
        public TTypedMetadata(string key, T value, bool isTraceLog = false) : base(key)
        {
            Value = value;

            if (Value is byte)
            {
                MetadataType = (byte)HeaderValueTag.HeaderValueTagTypeUchar;
            }
            else if (Value is int)
            {
                MetadataType = (byte)HeaderValueTag.HeaderValueTagTypeInt;
            }
            else if (Value is double)
            {
                MetadataType = (byte)HeaderValueTag.HeaderValueTagTypeDouble;
            }
            else if (Value is string)
            {
                MetadataType = (byte)HeaderValueTag.HeaderValueTagTypeString;
            }
            else
            {
                // Any other runtime type, such as a bool, is tagged as string, and Write turns it
                // into text with Convert.ChangeType.
                MetadataType = (byte)HeaderValueTag.HeaderValueTagTypeString;
            }

            if (isTraceLog)
            {
                TLogger.Trace(String.Format("{0} [{1}]: {2}", Key, GetMetadataTypeName(), FromUtf8ToDefault(Value)));
            }
            else
            {
                TLogger.Debug(String.Format("{0} [{1}]: {2}", Key, GetMetadataTypeName(), FromUtf8ToDefault(Value)));
            }
        }

        /// <summary>
        /// Re-decodes a string's UTF-8 bytes with Encoding.Default; this changes only the logged
        /// text, not the stored Value. Non-strings are logged through ToString.
        /// </summary>
        private string FromUtf8ToDefault(object aValue)
        {
            if (aValue is string lValue)
            {
                var lBytes = System.Text.Encoding.UTF8.GetBytes(lValue);
                return System.Text.Encoding.Default.GetString(lBytes);
            }

            return aValue.ToString();
        }
    }
}
