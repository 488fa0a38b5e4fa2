/*
 * Serializes one acquisition channel of an injection into the binary stream. A channel is a
 * signal, a spectral field or a mass-spectrometry raw item. Each Process overload writes the same
 * frame in the same order: the one-based channel id, the name, an empty data block, a type tag,
 * the detector metadata, the data payload and a closing empty data block. The tag is 2 for signals
 * and 4 for spectral and mass channels. WriteMetadata picks the metadata set by testing the item's
 * runtime interface. The payload goes to TChannel1D for signals or to TChannel2D for spectra, and
 * any failure is rethrown as an ApplicationException naming the channel.
 */
using Thermo.Chromeleon.Sdk.Interfaces.Data;
using System;
using System.IO;
using Thermo.Chromeleon.Sdk.Interfaces.RawData;
using System.Collections.Generic;
using Thermo.Chromeleon.Sdk.Interfaces.Acquisition;

namespace chromeleon2mcds.Tornero {
    class TChannel {
        /// <summary>
        /// Writes a chromatogram channel. The id comes from TInjection.ProcessChannels, which
        /// numbers channels from 1 in the order of the injection's children.
        /// </summary>
        internal static void Process(int aId, ISignal aSignal, BinaryWriter aWriter) {

            try {
                TLogger.Debug(string.Format("... signal channel ({0}): {1}", aId, aSignal.Name));

                // Ids are one-based
                aWriter.Write(aId);

                // Channel name
                TBase.WriteString(aSignal.Name, aWriter);

                // Skips data block
                TDataBlock lSkipBegin = new TDataBlock();
                {
                    // StartStore records the position and writes a 32-bit zero. EndStore, called
                    // with nothing written in between, measures 4 bytes, seeks back, rewrites the
                    // length as 4 - 4 = 0 and returns to the end, so the pair leaves an empty
                    // block made of one zero int.
                    lSkipBegin.StartStore(aWriter);
                    lSkipBegin.EndStore(aWriter);
                }

                // Channel main tag
                const char lSignalTag = (char)2;
                // BinaryWriter writes a char through its encoding; with the default UTF-8 writer
                // created in TInjection, code point 2 becomes a single byte.
                aWriter.Write(lSignalTag);

                // Detector metadata
                WriteMetadata(aSignal, aWriter);

                // Signal 1D
                TChannel1D.Process(aSignal, aWriter);

                // Skip data block
                TDataBlock lSkipEnd = new TDataBlock();
                {
                    // The closing empty block comes after the payload, and moving it would shift
                    // every later byte of the injection file.
                    lSkipEnd.StartStore(aWriter);
                    lSkipEnd.EndStore(aWriter);
                }

            } catch (Exception e) {
                // Any exception, including one from metadata or payload writing, is replaced by an
                // ApplicationException whose text carries the channel name and the original
                // message. Bytes already written for this channel stay in the stream.
                throw new ApplicationException("Error processing signal channel " + aSignal.Name + ": " + e.Message);
            }
        }

        /// <summary>
        /// Same frame as the signal overload, but the tag is 4 and the payload is a list of spectra
        /// written by TChannel2D.
        /// </summary>
        internal static void Process(int aId, ISpectralField aSpectra, BinaryWriter aWriter) {

            try {
                TLogger.Debug(string.Format("... spectral channel ({0}): {1}", aId, aSpectra.Name));

                // Ids are one-based
                aWriter.Write(aId);

                // Channel name
                TBase.WriteString(aSpectra.Name, aWriter);

                // Skips data block
                TDataBlock lSkipBegin = new TDataBlock();
                {
                    lSkipBegin.StartStore(aWriter);
                    lSkipBegin.EndStore(aWriter);
                }

                // Channel main tag
                const char lSpectralTag = (char)4;
                aWriter.Write(lSpectralTag);

                // Detector metadata
                WriteMetadata(aSpectra, aWriter);

                // Spectral 3D
                TChannel2D.Process(aSpectra, aWriter);

                // Skip data block
                TDataBlock lSkipEnd = new TDataBlock();
                {
                    lSkipEnd.StartStore(aWriter);
                    lSkipEnd.EndStore(aWriter);
                }
            } catch (Exception e) {
                throw new ApplicationException("Error processing spectral channel " + aSpectra.Name + ": " + e.Message);
            }
        }

        /// <summary>
        /// Mass channels reuse tag 4, so in the file they share the spectral frame. Only the
        /// metadata keys differ, and the spectrum ids are scan numbers taken from the file header
        /// range.
        /// </summary>
        internal static void Process(int aId, IMsRawItem aMass, BinaryWriter aWriter) {

            try {
                TLogger.Debug(string.Format("... mass channel ({0}): {1}", aId, aMass.Name));

                // Ids are one-based
                aWriter.Write(aId);

                // Channel name
                TBase.WriteString(aMass.Name, aWriter);

                // Skips data block
                TDataBlock lSkipBegin = new TDataBlock();
                {
                    lSkipBegin.StartStore(aWriter);
                    lSkipBegin.EndStore(aWriter);
                }

                // Channel main tag
                const char lSpectralTag = (char)4;
                aWriter.Write(lSpectralTag);

                // Detector metadata
                WriteMetadata(aMass, aWriter);

                // Spectral 3D
                TChannel2D.Process(aMass, aWriter);

                // Skip data block
                TDataBlock lSkipEnd = new TDataBlock();
                {
                    lSkipEnd.StartStore(aWriter);
                    lSkipEnd.EndStore(aWriter);
                }
            } catch (Exception e) {
                throw new ApplicationException("Error processing mass channel " + aMass.Name + ": " + e.Message);
            }
        }

        /// <summary>
        /// Order of metadata cannot be changed!
        /// </summary>
        /// <param name="aChannel"></param>
        /// <param name="aWriter"></param>
        static void WriteMetadata(IDataItem aChannel, BinaryWriter aWriter) {
            // Entries are collected in a list and flushed in one TBase.WriteMetadata call at the
            // end. Position in the list is the order in the file, so inserting a key shifts every
            // later entry.
            List<TMetadata> lMetadata = new List<TMetadata>();

            // Generic
            TBase.AddMetadata(ref lMetadata, "Creation" /* 0 */, aChannel.Creation.StartTime.ToString());
            TBase.AddMetadata(ref lMetadata, "LastUpdate" /* 1 */, aChannel.LastUpdate.StartTime.ToString());

            // Signal-specific metadata
            ISignal lSignal = aChannel as ISignal;
            // Branches are tried in the order signal, spectral field, mass item, so an object
            // implementing more than one interface gets only the first matching set. An item
            // matching none gets just the two generic entries, Creation and LastUpdate.
            if (lSignal != null) {
                TBase.AddMetadata(ref lMetadata, "ChannelName" /* 2 */, lSignal.Metadata.ChannelName);
                TBase.AddMetadata(ref lMetadata, "DetectorDevice" /* 3 */, lSignal.Metadata.DetectorDevice);
                TBase.AddMetadata(ref lMetadata, "IsContinuous" /* 4 */, TBase.GetByteBool(lSignal.Metadata.IsContinuous));
                TBase.AddMetadata(ref lMetadata, "IsEvaluated" /* 5 */, TBase.GetByteBool(lSignal.Metadata.IsEvaluated));
                TBase.AddMetadata(ref lMetadata, "IsFinished" /* 6 */, TBase.GetByteBool(lSignal.Metadata.IsFinished));
                TBase.AddMetadata(ref lMetadata, "IsVirtualChannel" /* 7 */, TBase.GetByteBool(lSignal.Metadata.IsVirtualChannel));
                TBase.AddMetadata(ref lMetadata, "Label" /* 8 */, lSignal.Metadata.Label);
                // Per the inline index comments, each axis call fills three consecutive slots:
                // SignalAxis starts at 9, TimeAxis at 12, and StepMax lands at 15.
                TBase.GetMetadataFromAxis("SignalAxis", lSignal.Metadata.SignalAxis, ref lMetadata); // 9
                TBase.GetMetadataFromAxis("TimeAxis", lSignal.Metadata.TimeAxis, ref lMetadata); // 12
                TBase.AddMetadata(ref lMetadata, "StepMax" /* 15 */, lSignal.Metadata.StepMax);
                TBase.AddMetadata(ref lMetadata, "StepMin" /* 16 */, lSignal.Metadata.StepMin);
                TBase.AddMetadata(ref lMetadata, "User" /* 17 */, lSignal.Metadata.User);
            } else {
                ISpectralField lSpectral = aChannel as ISpectralField;
                if (lSpectral != null) {
                    TBase.AddMetadata(ref lMetadata, "DetectorDevice" /* 2 */, lSpectral.Metadata.DetectorDevice);
                    TBase.AddMetadata(ref lMetadata, "DetectorSerialNumber" /* 3 */, lSpectral.Metadata.DetectorSerialNumber);
                    // Detector types outside the four named cases are stored as an empty string.
                    TBase.AddMetadata(ref lMetadata, "DetectorType" /* 4 */, GetDetectorTypeName(lSpectral.Metadata.DetectorType));
                    TBase.AddMetadata(ref lMetadata, "IsFinished" /* 5 */, TBase.GetByteBool(lSpectral.Metadata.IsFinished));
                    TBase.AddMetadata(ref lMetadata, "IsTimeContinuous" /* 6 */, TBase.GetByteBool(lSpectral.Metadata.IsTimeContinuous));
                    TBase.AddMetadata(ref lMetadata, "Name" /* 7 */, lSpectral.Metadata.Name);
                    // Three axes in a row start at 8, 11 and 14, each taking three slots, which
                    // puts StepMax at 17.
                    TBase.GetMetadataFromAxis("ScanAxis", lSpectral.Metadata.ScanAxis, ref lMetadata); // 8
                    TBase.GetMetadataFromAxis("SignalAxis", lSpectral.Metadata.SignalAxis, ref lMetadata); // 11
                    TBase.GetMetadataFromAxis("TimeAxis", lSpectral.Metadata.TimeAxis, ref lMetadata); // 14
                    TBase.AddMetadata(ref lMetadata, "StepMax" /* 17 */, lSpectral.Metadata.StepMax);
                    TBase.AddMetadata(ref lMetadata, "StepMin" /* 18 */, lSpectral.Metadata.StepMin);
                    // Structured spectrum metadata is appended last under the SSMD prefix, after
                    // the numbered entries.
                    TBase.GetStructuredSpectrumMetadata("SSMD", lSpectral.Metadata.StructuredSpectrumMetadata, ref lMetadata);
                } else {
                    IMsRawItem lMs = aChannel as IMsRawItem;
                    if (lMs != null) {
                        // Mass items take these entries from the raw file header rather than from
                        // channel metadata; indices 2 to 18 follow the header fields.
                        TBase.AddMetadata(ref lMetadata, "EndTime" /* 2 */, lMs.FileHeader.EndTime);
                        TBase.AddMetadata(ref lMetadata, "ExpectedRuntime" /* 3 */, lMs.FileHeader.ExpectedRuntime);
                        TBase.AddMetadata(ref lMetadata, "FirstSpectrum" /* 4 */, lMs.FileHeader.FirstSpectrum);
                        TBase.AddMetadata(ref lMetadata, "HardwareVersion" /* 5 */, lMs.FileHeader.HardwareVersion);
                        TBase.AddMetadata(ref lMetadata, "HasMsDetector" /* 6 */, TBase.GetByteBool(lMs.FileHeader.HasMsDetector));
                        TBase.AddMetadata(ref lMetadata, "HighMass" /* 7 */, lMs.FileHeader.HighMass);
                        TBase.AddMetadata(ref lMetadata, "LastSpectrum" /* 8 */, lMs.FileHeader.LastSpectrum);
                        TBase.AddMetadata(ref lMetadata, "LowMass" /* 9 */, lMs.FileHeader.LowMass);
                        TBase.AddMetadata(ref lMetadata, "MassResolution" /* 10 */, lMs.FileHeader.MassResolution);
                        TBase.AddMetadata(ref lMetadata, "MaxIntegratedIntensity" /* 11 */, lMs.FileHeader.MaxIntegratedIntensity);
                        TBase.AddMetadata(ref lMetadata, "MaxIntensity" /* 12 */, lMs.FileHeader.MaxIntensity);
                        TBase.AddMetadata(ref lMetadata, "Model" /* 13 */, lMs.FileHeader.Model);
                        TBase.AddMetadata(ref lMetadata, "Name" /* 14 */, lMs.FileHeader.Name);
                        TBase.AddMetadata(ref lMetadata, "SerialNumber" /* 15 */, lMs.FileHeader.SerialNumber);
                        TBase.AddMetadata(ref lMetadata, "SoftwareVersion" /* 16 */, lMs.FileHeader.SoftwareVersion);
                        TBase.AddMetadata(ref lMetadata, "StartTime" /* 17 */, lMs.FileHeader.StartTime);
                        // Tolerance units other than mmu, ppm and amu become an empty string.
                        TBase.AddMetadata(ref lMetadata, "ToleranceUnit" /* 18 */, GetMsToleranceUnitsName(lMs.FileHeader.ToleranceUnit));
                        // Detector metadata follows under keys prefixed with MsMD, then structured
                        // metadata under SSMD.
                        GetMsRawMetadata("MsMD", lMs.Metadata, ref lMetadata);
                        TBase.GetStructuredSpectrumMetadata("SSMD", lMs.Metadata.StructuredSpectrumMetadata, ref lMetadata);
                    }
                }
            }

            // Flush all metadata
            TBase.WriteMetadata(ref lMetadata, aWriter);
            lMetadata.Clear();
        }

        /// <summary>
        /// Adds the mass item's detector metadata with each key prefixed by the label and a dot.
        /// For example, label MsMD gives MsMD.DetectorDevice, MsMD.ScanAxis and so on. The order
        /// mirrors the spectral-field branch of WriteMetadata.
        /// </summary>
        static void GetMsRawMetadata(string aLabel, IMsRawMetadata aMetadata, ref List<TMetadata> aMetadataList) {
            TBase.AddMetadata(ref aMetadataList, aLabel + ".DetectorDevice", aMetadata.DetectorDevice);
            TBase.AddMetadata(ref aMetadataList, aLabel + ".DetectorSerialNumber", aMetadata.DetectorSerialNumber);
            TBase.AddMetadata(ref aMetadataList, aLabel + ".DetectorType", GetDetectorTypeName(aMetadata.DetectorType));
            TBase.AddMetadata(ref aMetadataList, aLabel + ".Name", aMetadata.Name);
            TBase.AddMetadata(ref aMetadataList, aLabel + ".IsFinished", TBase.GetByteBool(aMetadata.IsFinished));
            TBase.AddMetadata(ref aMetadataList, aLabel + ".IsTimeContinuous", TBase.GetByteBool(aMetadata.IsTimeContinuous));
            TBase.GetMetadataFromAxis(aLabel + ".ScanAxis", aMetadata.ScanAxis, ref aMetadataList);
            TBase.GetMetadataFromAxis(aLabel + ".SignalAxis", aMetadata.SignalAxis, ref aMetadataList);
            TBase.GetMetadataFromAxis(aLabel + ".TimeAxis", aMetadata.TimeAxis, ref aMetadataList);
            TBase.AddMetadata(ref aMetadataList, aLabel + ".StepMax", aMetadata.StepMax);
            TBase.AddMetadata(ref aMetadataList, aLabel + ".StepMin", aMetadata.StepMin);
        }

        /// <summary>
        /// Maps the SDK detector type to a short name; any other value maps to an empty string.
        /// </summary>
        static string GetDetectorTypeName(DetectorType aDetectorType) {
            switch (aDetectorType) {
                case DetectorType.UV:
                    return "UV";
                case DetectorType.Fluorescence:
                    return "Fluorescence";
                case DetectorType.Mass_Spectrometer:
                    return "MS";
                case DetectorType.Amperometry:
                    return "Amperometry";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Maps the tolerance unit to its lower-case abbreviation, with an empty string for any
        /// other value.
        /// </summary>
        static string GetMsToleranceUnitsName(MsToleranceUnits aUnit) {
            switch (aUnit) {
                case MsToleranceUnits.Mmu:
                    return "mmu";
                case MsToleranceUnits.Ppm:
                    return "ppm";
                case MsToleranceUnits.Amu:
                    return "amu";
                default:
                    return "";
            }
        }
    }
}
