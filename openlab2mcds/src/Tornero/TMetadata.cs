/*
 * One metadata entry: a key, a one-byte type code and a dynamically typed value, which Write
 * serialises as the key string, the code byte, then the value converted to the type the code
 * selects.
 */
using System;
using System.IO;

namespace openlab2mcds.Tornero
{
    class TMetadata
    {
        internal string      Key { get; }
        internal byte MetadataType { get; set; }
        /// <summary>
        /// Being dynamic, Value is checked only when Write converts it, so a value that cannot
        /// convert fails at write time.
        /// </summary>
        internal dynamic     Value { get; set; }

        public TMetadata(string key) {
            this.Key          = key;
            this.MetadataType = 0;
            this.Value        = null;
        }

        public void Write(BinaryWriter aWriter)
        {
            TBase.WriteString(Key, aWriter);
            aWriter.Write(MetadataType);

            // Codes 0, 1, 4 and 8 select string, byte, int and double, the numeric codes matching
            // the bytes written. Any other code throws after the key and code are already written.
            if (MetadataType == 0)
            {
                TBase.WriteString((string)Convert.ChangeType(Value, typeof(string)), aWriter);
            }
            else if (MetadataType == 1)
            {
                aWriter.Write((byte)Convert.ChangeType(Value, typeof(byte)));
            }
            else if (MetadataType == 4)
            {
                aWriter.Write((int)Convert.ChangeType(Value, typeof(int)));
            }
            else if (MetadataType == 8)
            {
                aWriter.Write((double)Convert.ChangeType(Value, typeof(double)));
            }
            else
                throw new Exception("Faltal error (Metadata)");
        }

        protected string GetMetadataTypeName()
        {
            // Codes other than 1, 4 and 8 fall to default and are named string, whereas Write
            // throws for them.
            switch (this.MetadataType)
            {
                default:
                case 0:
                    return "string";
                case 1:
                    return "byte";
                case 4:
                    return "integer";
                case 8:
                    return "double";
            }
        }
    }
}
