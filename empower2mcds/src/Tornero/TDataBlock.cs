/*
 * Writes a length-prefixed block: StartStore reserves a four-byte size, and EndStore, called after
 * the payload, fills it in.
 */
using System.IO;

namespace empower2mcds.Tornero
{
	internal class TDataBlock
	{
		private long StartPos { get; set; }
		private long EndPos { get; set; }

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
			int lDataSize = (int)(EndPos - StartPos);
			aWriter.Seek(-lDataSize, SeekOrigin.Current);
			// The size excludes the prefix: start 100 and end 124 give 24, so 20 is written, and
			// the writer then returns to 124.
			int lBlockSize = lDataSize - 4;
			aWriter.Write(lBlockSize);
			aWriter.Seek(lBlockSize, SeekOrigin.Current);
		}
	}
}
