/*
 * Holds one typed metadata entry and serializes it as the key string, one type byte, then the
 * value encoded for that type. A new entry starts as the string type with a null Value;
 * MetadataType and Value are set after construction.
 */
using System;
using System.IO;

namespace openlab2mcds.Tornero
{
    /// <summary>
    /// Metadata
    /// </summary>
    internal class TMetadata
    {
        // Key
        internal string Key { get; }

        // Value type
        internal byte MetadataType { get; set; }

        // Value 
        internal object Value { get; set; }

        /// <summary>
        /// Create metadata
        /// </summary>
        /// <param name="key">Key</param>
        public TMetadata(string key)
        {
            Key = key;
            // The string type is the default, so an entry whose type is never set is written as
            // text.
            MetadataType = (byte)TMetadataType.tmt_String;
            Value = null;
        }

        /// <summary>
        /// Write metadata to stream
        /// </summary>
        /// <param name="aWriter">Stream write</param>
        public void Write(BinaryWriter aWriter)
        {
            TBase.WriteString(Key, aWriter);
            aWriter.Write(MetadataType);

            // The value is converted to the declared type at write time. For example, an int 5
            // tagged tmt_Double is written as the 8-byte double 5.0. A value that cannot convert
            // throws after the key and type byte are already written.
            switch (MetadataType)
            {
                case (byte)TMetadataType.tmt_String:
                        TBase.WriteString((string)Convert.ChangeType((dynamic)Value, typeof(string)), aWriter);
                    break;

                case (byte) TMetadataType.tmt_Byte:
                        aWriter.Write((byte)Convert.ChangeType((dynamic)Value, typeof(byte)));
                    break;

                case (byte)TMetadataType.tmt_Integer:
                        aWriter.Write((int)Convert.ChangeType((dynamic)Value, typeof(int)));
                    break;

                case (byte)TMetadataType.tmt_Double:
                        // Value is first converted to double through dynamic, so a string value
                        // throws here instead of being parsed.
                        aWriter.Write((double)Convert.ChangeType((double)(dynamic)Value, typeof(double)));
                    break;

                default:
                    // An unknown type byte throws, leaving the key and type byte already in the
                    // stream.
                    throw new Exception("Faltal error (Metadata)");
            }
        }

        /// <summary>
        /// Get metadata type string
        /// </summary>
        /// <returns>Metadata type</returns>
        protected string GetMetadataTypeName()
        {
            // Unknown types are reported as "string" here, while Write throws for them.
            switch (MetadataType)
            {
                case (byte)TMetadataType.tmt_Byte: return "byte";
                case (byte)TMetadataType.tmt_Integer: return "integer";
                case (byte)TMetadataType.tmt_Double: return "double";
                default:
                    return "string";
            }
        }

    }
}
