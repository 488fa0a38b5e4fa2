/*
 * Converts one Chromeleon sequence into a directory of per-injection outputs. The injection total
 * is counted first, so a sequence without channel-bearing injections is rejected before anything
 * is created. Each injection that passes the optional name filter and has channels then goes to
 * the injection processor along with the sequence-level metadata. Returns 0, or 2 if the sequence
 * is empty or any injection fails.
 */
using System.Collections.Generic;
using System.IO;
using Thermo.Chromeleon.Sdk.Interfaces.Data;

namespace chromeleon2mcds.Tornero
{
    internal class TSequence
    {
        internal static int Process (ISequence aSequence, TOptions aOptions, string aFolderDirectoryPath, ref List<TMetadata> aTorneroMetadata, ref List<string> aProcessedList)
        {
            int result = 0;
            // The total counts channel-bearing injections before the name filter is applied, so
            // the "Injection n of total" progress can finish with n below the total.
            int injectionCount = GetInjectionCount (aSequence);
            if (injectionCount == 0)
            {
                TLogger.Warn ("Sequence '" + aSequence.Name + "' has no injections.");
                // No directory is created for a rejected sequence.
                return 2;
            }

            TLogger.Info ("Processing sequence '" + aSequence.Name + "'");

            // setup directory
            string sequenceDirectoryPath = Path.Combine (aFolderDirectoryPath, aSequence.Name);
            TFileSystem.SetupDirectory (sequenceDirectoryPath);

            List<TMetadata> sequenceMetadatas = GetSequenceMetadata (aSequence);

            int computedInjections = 0;
            foreach (IDataItem child in aSequence.Children)
            {
                if (child is IInjection injection)
                {
                    // Filtering applies only when at least one filter is configured; a
                    // non-matching injection is skipped without affecting the result.
                    if ((aOptions.ChromeleonInjectionFilters.Count > 0) && ! TInjection.FilterByName (injection, aOptions.ChromeleonInjectionFilters))
                    {
                        TLogger.Info ("Injection '" + injection.Name + "' does not match the filter");
                        continue;
                    }

                    if (TInjection.GetChannelCount (injection) > 0)
                    {
                        computedInjections++;
                        TLogger.Info (string.Format ("Injection {0} of {1}", computedInjections, injectionCount));
                        string injectionTorneroFilename = TInjection.Process (injection, sequenceDirectoryPath, ref aTorneroMetadata, aSequence.Name, ref sequenceMetadatas);
                        if (! string.IsNullOrEmpty (injectionTorneroFilename))
                        {
                            aProcessedList.Add (injectionTorneroFilename);
                        }
                        else
                        {
                            // A failed injection marks the sequence as failed, but the loop
                            // continues with the remaining injections.
                            result = 2;
                        }
                    }
                    else
                    {
                        TLogger.Info ("Injection '" + injection.Name + "' has no TORNERO channels");
                    }
                }
                else
                {
                    TLogger.Debug (string.Format ("... skip {0} item ({1})", child.Name, child.GetType ()));
                }
            }
            // The check covers the whole shared list, including entries added by earlier calls,
            // not only this sequence's injections. When the list is non-empty, the sequence
            // directory is appended after its files.
            if (aProcessedList.Count > 0)
            {
                aProcessedList.Add (sequenceDirectoryPath);
            }
            TLogger.Info ("Sequence '" + aSequence.Name + "' processed");
            TLogger.Interactive ("\n");
            return result;
        }

        private static int GetInjectionCount (ISequence aSequence)
        {
            int result = 0;
            foreach (IDataItem child in aSequence.Children)
            {
                if (child is IInjection injection)
                {
                    if (TInjection.GetChannelCount (injection) > 0)
                    {
                        result++;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the sequence-level entries passed to each processed injection: the creation and
        /// last-update start times as text, plus the description and instrument.
        /// </summary>
        private static List<TMetadata> GetSequenceMetadata (ISequence aSequence)
        {
            var result = new List<TMetadata> ();
            TBase.AddMetadata (ref result, "Creation", aSequence.Creation.StartTime.ToString (), false);
            TBase.AddMetadata (ref result, "LastUpdate", aSequence.LastUpdate.StartTime.ToString (), false);
            TBase.AddMetadata (ref result, "Description", aSequence.Description, false);
            TBase.AddMetadata (ref result, "Instrument", aSequence.Instrument, false);
            return result;
        }
    }
}
