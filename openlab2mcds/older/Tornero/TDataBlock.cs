namespace openlab2mcds.Tornero;

using System.IO;

internal class TDataBlock
{
	#region Properties

	/// <summary>
	/// Position of the start of the datablock
	/// </summary>
	private long StartPos { get; set; }
	/// <summary>
	/// The position of the end of the datablock
	/// </summary>
	private long EndPos { get; set; }
	#endregion

	/// <summary>
	/// Initializes a new instance of the <see cref="TDataBlock"/> class.
	/// </summary>
	internal TDataBlock()
	{
		StartPos = 0;
		EndPos = 0;
	}

	/// <summary>
	/// Sets the start of a datablock
	/// </summary>
	/// <param name="aWriter">(<see cref="BinaryWriter"/>) The writer from which the current position should be read</param>
	internal void StartStore(BinaryWriter aWriter)
	{
		// Remember where the 4-byte length placeholder begins so EndStore can come back and fill
		// it in.
		StartPos = aWriter.Seek(0, SeekOrigin.Current);
		aWriter.Write(0);
	}

	/// <summary>
	/// Sets the end of a datablock
	/// </summary>
	/// <param name="aWriter">(<see cref="BinaryWriter"/>) The writer in which the datablock has been written</param>
	internal void EndStore(BinaryWriter aWriter)
	{
		// Get the write position to calculate data block length...
		EndPos = aWriter.Seek(0, SeekOrigin.Current);

		// Reposition write position, 4 = size of the length prefix
		var blockLength = (int)(EndPos - StartPos);
		// Step back over the payload and the placeholder; for 10 payload bytes, blockLength is 14.
		aWriter.Seek(-blockLength, SeekOrigin.Current);

		// Write length of Array
		var payloadLength = blockLength - 4;
		// The stored length counts the payload only, excluding its own 4 bytes, e.g. 14 - 4 = 10.
		aWriter.Write(payloadLength);

		// Jump forward past the payload so the writer ends where it was before EndStore.
		aWriter.Seek(payloadLength, SeekOrigin.Current);
	}
}
