/*
 * Turns one injection into its own .tornero file. Process counts the channels, derives and checks
 * the target path, then writes a fixed sequence: file header, tornero metadata, sequence name and
 * metadata, injection name and metadata, the channel count, every channel via TChannel, and three
 * trailing empty blocks. GetChannelCount and ProcessChannels apply the same type test, so the
 * count written ahead of the channels equals the number of channel frames that follow.
 * FilterByName decides by regular expression which injections are processed at all.
 */
using System.IO;
using Thermo.Chromeleon.Sdk.Interfaces.Data;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace chromeleon2mcds.Tornero {
    class TInjection {

        /// <summary>
        /// Processes the content of an injection and saves data to a TORNERO file.
        /// A metadata data structure is created as an injection may store various
        /// data blocks (signals, spectra, etc) and injection-specific
        /// metadata (i.e. InjectionType, InjectTime, Position, Volume, etc)
        /// 
        /// The file name of the TORNERO file is the sequence name plus the injection name
        /// combined, so every TORNERO file represents an injection.
        /// </summary>
        /// <param name="aInjection"></param>
        /// <param name="aDirectory"></param>
        internal static string Process(IInjection aInjection,
            string aDirectory,
            ref List<TMetadata> aTorneroMD,
            string aSequenceName,
            ref List<TMetadata> aSequenceMD) {

            TLogger.Info("Processing '" + aInjection.Name + "' injection");

            // Injections with no signal, spectral or mass children produce no file. The
            // empty-string return tells the caller nothing was written, as does the overwrite
            // refusal below.
            int lChannelCount = GetChannelCount(aInjection);
            if (lChannelCount == 0) {
                TLogger.Warn("Detected an injection with no channels");
                return "";
            }

            // TORNERO filename
            string lFile = TFileSystem.GetValidFilename(Path.GetFileNameWithoutExtension(Path.GetFileName(aInjection.Url.LocalPath)) + "_" + aInjection.Name + ".tornero");

            // TORNERO full path
            string lPath = Path.Combine(aDirectory, lFile);

            // The file name built above is the injection URL's local file name without extension,
            // an underscore and the injection name, passed through TFileSystem.GetValidFilename.
            // For example, a URL ending in Seq1.seq with injection Std 1 gives Seq1_Std 1.tornero
            // before that step.
            TLogger.Info("Exporting injection data to '" + lPath + "' ...");

            // See whether we may overwrite data
            if (!TOptions.Overwrite && File.Exists(lPath)) {
                TLogger.Warn("File '" + lPath + "' already exists and overwriting is not allowed.");
                return "";
            }

            // FileMode.Create truncates any existing file, which is reached only when overwriting
            // is allowed. The using block closes the file even when a channel throws, keeping what
            // was written so far, and the exception then leaves Process.
            using (BinaryWriter lWriter = new BinaryWriter(File.Open(lPath, System.IO.FileMode.Create))) {

                // Header for file identification and version
                TBase.WriteHeader(lWriter);

                // Skip
                TDataBlock lSkipBlock = new TDataBlock();
                {
                    // Empty block after the header: the pair writes one 32-bit zero length, since
                    // nothing is stored between StartStore and EndStore.
                    lSkipBlock.StartStore(lWriter);
                    lSkipBlock.EndStore(lWriter);
                }

                // Generic metadata
                TBase.WriteMetadata(ref aTorneroMD, lWriter);

                // Data storage pack level
                lWriter.Write(1);

                // File version
                lWriter.Write(1);

                // Parent name
                TBase.WriteString(aSequenceName, lWriter);

                // Save a reserved data block
                TDataBlock lSequenceMD = new TDataBlock();
                {
                    // Reserved block to store sequence MD
                    lSequenceMD.StartStore(lWriter);
                    // StartStore and EndStore run back to back, so this block is empty and the
                    // sequence metadata written next lies after its zero length field.
                    lSequenceMD.EndStore(lWriter);
                }

                // TORNERO MD
                TBase.WriteMetadata(ref aSequenceMD, lWriter);

                // Data storage pack level level
                lWriter.Write(1);

                // File version
                lWriter.Write(1);

                // Injection name
                TBase.WriteString(aInjection.Name, lWriter);

                // Save a reserved data block
                TDataBlock lTorneroHeaders = new TDataBlock();
                {
                    // Reserved block to store injection MD and channel list
                    lTorneroHeaders.StartStore(lWriter);
                    // Same empty-block pattern, so the injection metadata and channel list that
                    // follow are not counted in its length.
                    lTorneroHeaders.EndStore(lWriter);
                }

                // Injection metadata
                WriteMetadata(aInjection, lWriter);

                // Save channel count
                lWriter.Write(lChannelCount);

                // Store channel metadata
                ProcessChannels(aInjection, lChannelCount, lWriter);

                // Jump beyond channel metadata data block, if any data is to be written
                TDataBlock lChannelMD = new TDataBlock();
                {
                    // This and the next two empty blocks close the file, adding 12 bytes of zeros
                    // after the last channel.
                    lChannelMD.StartStore(lWriter);
                    lChannelMD.EndStore(lWriter);
                }

                // Save a reserved data block to store tracks packs
                TDataBlock lTrackPack = new TDataBlock();
                {
                    lTrackPack.StartStore(lWriter);
                    lTrackPack.EndStore(lWriter);
                }

                // Save a reserved data block to store track MD
                TDataBlock lTrackMD = new TDataBlock();
                {
                    lTrackMD.StartStore(lWriter);
                    lTrackMD.EndStore(lWriter);
                }
            }

            // Reached only when every channel has been written and the file has been closed.
            TLogger.Info("Injection was successfully saved to '" + lPath + "'.");

            TLogger.Interactive("\n");

            // Success
            return lPath;
        }

        /// <summary>
        /// Counts children that are signals, spectral fields or mass raw items. The test must match
        /// ProcessChannels, because this number is written before the channels and is also used in
        /// the progress text.
        /// </summary>
        internal static int GetChannelCount(IInjection aInjection) {
            int lChannelCount = 0;
            foreach (IDataItem lData in aInjection.Children) {
                if (lData is ISignal || lData is ISpectralField || lData is IMsRawItem) {
                    lChannelCount++;
                }
            }
            return lChannelCount;
        }

        /// <summary>
        /// Writes each qualifying child in child order with ids 1, 2, 3 and so on. The overload is
        /// chosen by the same order of casts as TChannel.WriteMetadata, with signals tested first.
        /// </summary>
        static int ProcessChannels(IInjection aInjection, int aChannelCount, BinaryWriter aWriter) {
            int lCount = 0;
            foreach (IDataItem lData in aInjection.Children) {
                if (lData is ISignal || lData is ISpectralField || lData is IMsRawItem) {
                    lCount += 1;
                    TLogger.Info(string.Format("Channel {0} of {1}", lCount, aChannelCount));
                    ISignal lSignal = lData as ISignal;
                    if (lSignal != null) {
                        TChannel.Process(lCount, lSignal, aWriter);
                    } else {
                        ISpectralField lSpectral = lData as ISpectralField;
                        if (lSpectral != null) {
                            TChannel.Process(lCount, lSpectral, aWriter);
                        } else {
                            IMsRawItem lMass = lData as IMsRawItem;
                            if (lMass != null) {
                                TChannel.Process(lCount, lMass, aWriter);
                            } else {
                                TLogger.Warn(string.Format("Skipping channel {0} (type '{1}' is not supported)", lData.Name, lData.GetType()));
                            }
                        }
                    }
                }
            }
            return lCount;
        }

        /// <summary>
        /// Order of metadata cannot be changed!
        /// </summary>
        /// <param name="injection"></param>
        /// <param name="writer"></param>
        static void WriteMetadata(IInjection injection, BinaryWriter writer) {
            // Fourteen entries, 0 to 13, are written in this order whatever their values. Position
            // encodes the key, so inserting one shifts all later entries.
            List<TMetadata> md = new List<TMetadata>();

            // Generic
            TBase.AddMetadata(ref md, "Creation" /* 0 */, injection.Creation.StartTime.ToString());
            TBase.AddMetadata(ref md, "LastUpdate" /* 1 */, injection.LastUpdate.StartTime.ToString());

            // Injection specific
            TBase.AddMetadata(ref md, "Comment" /* 2 */, injection.Comment.Value);
            TBase.AddMetadata(ref md, "ConcentrationLevel" /* 3 */, injection.ConcentrationLevel.Value);
            TBase.AddMetadata(ref md, "DilutionFactor" /* 4 */, injection.DilutionFactor.Value);
            TBase.AddMetadata(ref md, "Identification" /* 5 */, injection.Identification.Value);
            TBase.AddMetadata(ref md, "InjectionType" /* 6 */, GetInjectionTypeName(injection.InjectionType));
            TBase.AddMetadata(ref md, "InjectionVolume" /* 7 */, injection.InjectionVolume.Value);
            TBase.AddMetadata(ref md, "InjectTime" /* 8 */, injection.InjectTime.ToString());
            TBase.AddMetadata(ref md, "InstrumentMethodName" /* 9 */, injection.InstrumentMethodName.Value);
            TBase.AddMetadata(ref md, "Position" /* 10 */, injection.Position.Value);
            TBase.AddMetadata(ref md, "ProcessingMethodName" /* 11 */, injection.ProcessingMethodName.Value);
            TBase.AddMetadata(ref md, "Status" /* 12 */, GetStatusName(injection.Status));
            TBase.AddMetadata(ref md, "Weight" /* 13 */, injection.Weight.Value);

            // Flush all metadata
            TBase.WriteMetadata(ref md, writer);
            md.Clear();
        }

        /// <summary>
        /// Maps each known injection type to a readable sentence rather than the enum name; any
        /// other value maps to an empty string.
        /// </summary>
        static string GetInjectionTypeName(InjectionType injectionType) {
            switch (injectionType) {
                case InjectionType.Unknown:
                    return "An unknown sample";
                case InjectionType.Blank:
                    return "A blank run";
                case InjectionType.Check:
                    return "A validation sample";
                case InjectionType.Standard:
                    return "A standard sample";
                case InjectionType.MatrixBlank:
                    return "A matrix blank run";
                case InjectionType.Spiked:
                    return "A spiked sample(standard addition)";
                case InjectionType.Unspiked:
                    return "An unspiked sample(standard addition without added standard)";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Same pattern for injection status: a readable sentence per known value, empty string
        /// otherwise.
        /// </summary>
        static string GetStatusName(InjectionStatus status) {
            switch (status) {
                case InjectionStatus.Idle:
                    return "An idle injection (not started yet)";
                case InjectionStatus.Prepared:
                    return "A preparing, but not started injection";
                case InjectionStatus.Running:
                    return "A running injection";
                case InjectionStatus.Finished:
                    return "A finished injection";
                case InjectionStatus.Interrupted:
                    return "An interrupted (aborted) injection";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Returns true when no filters are given. Otherwise it returns true as soon as any pattern
        /// matches anywhere in the injection name, since Matches is unanchored; for example, filter
        /// Std accepts Std_01 and MyStd.
        /// </summary>
        internal static bool FilterByName(IInjection injection, List<string> chromeleonInjectionFilters) {
            if (chromeleonInjectionFilters.Count == 0) {
                return true;
            }

            foreach (string filter in chromeleonInjectionFilters) {
                // Each pattern is compiled anew on every call, and an invalid pattern throws
                // ArgumentException from the Regex constructor.
                if (new Regex(filter, RegexOptions.Compiled).Matches(injection.Name).Count > 0) {
                    return true;
                }
            }
            return false;
        }
    }
}
