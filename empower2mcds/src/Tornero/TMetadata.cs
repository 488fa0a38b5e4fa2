/*
 * Writes a keyed metadata entry to a binary stream: the key, a one-byte type tag, then the value
 * encoded according to that tag. The generic subclass chooses the tag from the runtime type of the
 * value it is given and logs the entry at trace or debug level. Write relies on the tag matching a
 * value that Convert.ChangeType can turn into the tagged type.
 */
using NLog;
using System;
using System.IO;

namespace empower2mcds.Tornero
{
    class TMetadata
    {
        protected string Key { get; }
        public byte MetadataType { get; set; }
        public object Value { get; set; }

        public TMetadata(string key)
        {
            Key = key;
            MetadataType = 0;
        }

        public void Write(BinaryWriter aWriter)
        {
            TBase.WriteString(Key, aWriter);
            aWriter.Write(MetadataType);

            // Tags other than 0, 1, 4 and 8 throw, and a value that cannot be converted to the
            // tagged type makes Convert.ChangeType throw.
            switch (MetadataType)
            {
                case 1:  // byte
                    aWriter.Write((byte)Convert.ChangeType(Value, typeof(byte)));
                    break;
                case 4:  // integer
                    aWriter.Write((int)Convert.ChangeType(Value, typeof(int)));
                    break;
                // A double is narrowed to a 4-byte float here, so a value such as 0.1d is written
                // as the nearest float.
                case 8:  // float
                    aWriter.Write((float)Convert.ChangeType(Value, typeof(float)));
                    break;
                case 0:  // string
                    // A null Value converts to null here and is written as an empty string.
                    TBase.WriteString((string)Convert.ChangeType(Value, typeof(string)) ?? "", aWriter);
                    break;
                default:
                    throw new Exception("Faltal error (Metadata)");
            }
        }

        protected string GetMetadataTypeName()
        {
            switch (MetadataType)
            {
                case 0: return "string";
                case 1: return "byte";
                case 4: return "integer";
                case 8: return "float";
            }
            // Tags outside the known set are shown as "string" in the log only; Write still throws
            // for them.
            return "string";
        }
    }


    class TTypedMetadata<T> : TMetadata
    {
        public TTypedMetadata(string key, T value, bool isTraceLog = false): base(key)
        {
            Value = value;

            // A null value or any type not matched here, such as long or bool, gets tag 0 and is
            // written through its string conversion.
            if (Value is byte _)
            {
                MetadataType = 0x01;
            }
            else if (Value is int)
            {
                MetadataType = 0x04;
            }
            else if (Value is double || Value is float)
            {
                MetadataType = 0x08;
            }
            else if (Value is string)
            {
                MetadataType = 0x00;
            }
            else
            {
                MetadataType = 0x00;
            }

            if (isTraceLog)
            {
                TLogger.Trace($"{ Key } [{ GetMetadataTypeName() }]: { FromUtf8ToDefault(Value) }");
            }
            else
            {
                TLogger.Debug($"{Key } [{ GetMetadataTypeName() }]: { FromUtf8ToDefault(Value) }");
            }
        }

        /// <summary>
        /// Text is re-read from its UTF-8 bytes with the platform default encoding for the log line
        /// only; other values use ToString, and null gives null.
        /// </summary>
        private string FromUtf8ToDefault(dynamic aValue)
        {
            if (aValue is string text)
            {
                byte[] buffer = System.Text.Encoding.UTF8.GetBytes(text);

                return System.Text.Encoding.Default.GetString(buffer);
            }
            else
            {
                return aValue?.ToString();
            }
        }
    }
}
