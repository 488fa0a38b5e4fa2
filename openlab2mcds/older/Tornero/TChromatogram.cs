namespace openlab2mcds.Tornero;

using System.IO;
using System.Collections.Generic;

using Agilent.OpenLab.DataAnalysis.Api;
using Agilent.OpenLab.DataAnalysis.Api.Client;

internal class TChromatogram
{
	/// <summary>
	/// Translates an Agilent Open Lab Chromatogram object to an TORNERO Chromatogram
	/// </summary>
	/// <param name="aChromatogram">(<see cref="IChromatogram"/>) The Open Lab chromatogram object to process.</param>
	/// <param name="aId">(<see langword="int"/>) The Id to use for the TORNERO Chromatogram.</param>
	/// <param name="aWriter">(<see cref="BinaryWriter"/>) The writer object to write the translated data to.</param>
	internal static void Process(IChromatogram aChromatogram, int aId, BinaryWriter aWriter)
	{
		// The id is written ahead of the name, so a reader must take the int first.
		aWriter.Write(aId);
		TBase.WriteString(aChromatogram.Name, aWriter);

		var dataBlock = new TDataBlock();
		// Start and end with nothing between writes an empty block whose length prefix is 0.
		dataBlock.StartStore(aWriter);

		dataBlock.EndStore(aWriter);
		// Written as a char, so BinaryWriter emits its encoded bytes rather than a fixed-size
		// integer.
		aWriter.Write('\u0002'); // Not standard

		// Chromatogram metadata goes before the axis metadata and the points; the output order is
		// fixed by these calls.
		WriteMetadata(aChromatogram, aWriter);

		var dataTiming = new TTiming("Chromatogram Data", true);
		// The null-conditionals do not protect the count below: a null chromatogram or data set
		// fails when reading Count.
		var chromatogramData = aChromatogram?.GetData();
		var dataPointCollection = chromatogramData?.DataPoints;
		dataTiming.StopAndLog();

		// The arrays are sized from Count, so the collection must yield exactly that many points
		// or the loop overruns or leaves trailing zeros.
		var totalCounter = dataPointCollection.Count;
		TLogger.Debug($" - Chromatogram: {totalCounter} points");

		var xArray = new double[totalCounter];
		var yArray = new double[totalCounter];

		var counter = 0;
		foreach (var dataPoint in dataPointCollection)
		{
			xArray[counter] = dataPoint.X;
			yArray[counter] = dataPoint.Y;

			counter++;
		}

		WriteMetadata(chromatogramData, aWriter);

		// X and Y are passed as parallel arrays of equal length, index i in both being one point.
		TBase.WriteBytes(xArray, yArray, aWriter, 8);

		// DataBlock
		var dataBlockEnd = new TDataBlock();
		// A second empty block closes the record, giving a 4-byte zero length.
		dataBlockEnd.StartStore(aWriter);

		dataBlockEnd.EndStore(aWriter);
	}

	#region Protected
	/// <summary>
	/// Writes the TORNERO metadata containing meta information about the current TORNERO Chromatogram
	/// </summary>
	/// <param name="aChromatogram">(<see cref="IChromatogram"/>) The chromatogram to get the metadata from</param>
	/// <param name="aWriter">(<see cref="BinaryWriter"/>) The writer object to write the metadata to</param>
	private static void WriteMetadata(IChromatogram aChromatogram, BinaryWriter aWriter)
	{
		var torneroMetadata = new List<TMetadata>();
		var metadataTiming = new TTiming("Chromatogram Metadata");
		TBase.AddMetadata(ref torneroMetadata, "TORNERO.Type", "Chromatogram");
		TBase.AddMetadata(ref torneroMetadata, "Description", aChromatogram.Description);
		// A chromatogram with no detector gets null detector entries.
		TBase.AddMetadata(ref torneroMetadata, "Detector.Name", aChromatogram.Detector?.Name);
		TBase.AddMetadata(ref torneroMetadata, "Detector.ChannelName", aChromatogram.Detector?.ChannelName);
		TBase.AddMetadata(ref torneroMetadata, "Detector.Type", aChromatogram.Detector?.Type.ToString());
		TBase.AddMetadata(ref torneroMetadata, "Detector.SerialNumber", aChromatogram?.Detector?.SerialNumber);

		metadataTiming.StopAndLog();
		TBase.WriteMetadata(ref torneroMetadata, aWriter);
		// Clearing a local list just before it goes out of scope has no effect on output.
		torneroMetadata.Clear();
	}

	/// <summary>
	/// Writes the TORNERO metadata containing information about the current TORNERO Chromatogram
	/// </summary>
	/// <param name="aChromatogramData">(<see cref="IChromatogramData"/>) The chromatogram data to get the metadata from</param>
	/// <param name="aWriter">(<see cref="BinaryWriter"/>) The writer object to write the metadata to</param>
	private static void WriteMetadata(IChromatogramData aChromatogramData, BinaryWriter aWriter)
	{
		var torneroMetadata = new List<TMetadata>();
		var metadataTiming = new TTiming("Chromatogram Data Metadata");
		TBase.AddMetadata(ref torneroMetadata, "XAxis.Label", aChromatogramData.XAxis.Label);
		TBase.AddMetadata(ref torneroMetadata, "XAxis.Unit", aChromatogramData.XAxis.Unit.ToString());
		TBase.AddMetadata(ref torneroMetadata, "YAxis.Label", aChromatogramData.YAxis.Label);
		TBase.AddMetadata(ref torneroMetadata, "YAxis.Unit", aChromatogramData.YAxis.Unit.ToString());

		metadataTiming.StopAndLog();
		TBase.WriteMetadata(ref torneroMetadata, aWriter);
		torneroMetadata.Clear();
	}
	#endregion
}
