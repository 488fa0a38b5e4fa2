using System.IO;

namespace chromeleon2mcds.Tornero {
    /// <summary>
    /// Data block for DataStorage serialization
    /// 
    /// In this C# version of the original C++ file,
    /// sizes are ALWAYS in BYTES!
    /// 
    /// Usage:
    ///     TDataBlock db;
    ///     db.StartStore( Ptr<TStream> stream );
    ///     ... // write any amount of stuff
    ///     db.EndStore( Ptr<TStream> stream );
    /// </summary>
    class TDataBlock {
        /// <summary>
        /// These are absolute stream positions in bytes.
        /// </summary>
        long StartPos { set; get; }
        long EndPos { set; get; }

        internal TDataBlock() {
            StartPos = 0;
            EndPos = 0;
        }

        /// <summary>
        /// Starts a DataBlock
        /// 
        /// Call this function prior to any writing
        /// </summary>
        /// <param name="aWriter"></param>
        internal void StartStore(BinaryWriter aWriter) {
            StartPos = aWriter.Seek(0, SeekOrigin.Current);
            // This writes a zero size as a placeholder, which EndStore later overwrites.
            aWriter.Write(0);
        }

        /// <summary>
        /// Ends a DataBlock
        /// </summary>
        /// <param name="aWriter"></param>
        internal void EndStore(BinaryWriter aWriter) {
            EndPos = aWriter.Seek(0, SeekOrigin.Current);
            // The size includes the 4-byte placeholder. For example, a block started at 100 and
            // ended at 130 gives 30, and 26 is stored. Blocks larger than int.MaxValue would not
            // fit this cast.
            int lSize = (int)(EndPos - StartPos);
            // The writer seeks back to the placeholder, patches it, and then seeks forward to
            // where it was. This needs a seekable stream, and the stream position is left
            // unchanged afterwards.
            aWriter.Seek(-lSize, SeekOrigin.Current);
            int lSizeMinusFirstField = lSize - sizeof(int);
            aWriter.Write(lSizeMinusFirstField);
            aWriter.Seek(lSizeMinusFirstField, SeekOrigin.Current);
        }
    }
}
