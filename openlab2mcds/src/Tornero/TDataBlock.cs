/*
 * Writes a length prefix for a block of binary output. StartStore reserves a 4-byte int at the
 * block start. After the content is written, EndStore seeks back, fills in the byte count that
 * follows the prefix, and returns to the end. StartStore must come before EndStore, on the same
 * seekable writer.
 */
using System.IO;

namespace openlab2mcds.Tornero
{
    class TDataBlock
    {
        long StartPos { get; set; }
        long EndPos { get; set; }

        internal TDataBlock()
        {
            StartPos = 0;
            EndPos = 0;
        }

        internal void StartStore(BinaryWriter aWriter)
        {
            StartPos = aWriter.Seek(0, SeekOrigin.Current);
            aWriter.Write(0);
        }

        internal void EndStore(BinaryWriter aWriter)
        {
            EndPos = aWriter.Seek(0, SeekOrigin.Current);
            int lBlockSize = (int)(EndPos - StartPos);
            aWriter.Seek(-lBlockSize, SeekOrigin.Current);
            // For example, start 100 and end 130 give a block size of 30: seek back to 100, write
            // 26, then skip 26 to land at 130 again.
            int lSize = lBlockSize - 4;
            aWriter.Write(lSize);
            aWriter.Seek(lSize, SeekOrigin.Current);
        }
    }
}
