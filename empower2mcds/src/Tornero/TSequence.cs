/*
 * Reads sample set data from the toolkit for the sequence row of each injection file. GetFields
 * lists the sample set field names. TInjection uses that list to keep these fields out of the
 * injection metadata. GetMetadata searches for sample sets by exact name, making up to three
 * attempts, and turns every field of every match into metadata. A null or empty name returns an
 * empty list without any query, and a fetch that still fails after the retries throws.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MillenniumToolkit;

namespace empower2mcds.Tornero
{
    internal class TSequence
    {
        internal static List<string> GetFields()
        {
            SampleSetViewer viewer = new SampleSetViewer();

            List<string> output = new List<string>();

            foreach (string field in viewer.Fields)
                output.Add(field);

            return output;
        }

        internal static List<TMetadata> GetMetadata(string aName)
        {
            List<TMetadata> metadata = new List<TMetadata>();

            // With no name there is nothing to search by, so the empty list is returned as is.
            if (!string.IsNullOrEmpty(aName))
            {

                SampleSetViewer viewer = new SampleSetViewer();
                viewer.Criteria = mtkCriteria.mtkSearch;
                MillenniumToolkit.SearchFields fields = viewer.SearchFields;

                MillenniumToolkit.SearchField field = new MillenniumToolkit.SearchField();
                field.Operator = mtkOperator.mtkEQ;
                field.Condition = aName;
                field.Name = "SampleSetName";
                field.Type = mtkFieldType.mtkSampleSet;

                fields.Add(field);

                MillenniumToolkit.SampleSets samplesets = null;

                // A successful fetch reaches the break, and a failure continues to the next
                // attempt; after the third failure the loop ends with samplesets still null.
                for (int i = 2; i >= 0; i--)
                {
                    try
                    {
                        samplesets = viewer.Fetch();
                    }
                    catch (Exception exc)
                    {
                        TLogger.Error(exc.Message);
                        if (i > 0)
                        {
                            TLogger.Warn("Trying to repeat fetch");
                            Thread.Sleep(1000);
                        }
                        continue;
                    }

                    break;
                }

                if (samplesets == null)
                    throw new Exception("Failed fetch");

                // When several sample sets share the name, the fields of each are appended in
                // turn, so field names can repeat in the list.
                foreach (MillenniumToolkit.SampleSet sampleset in samplesets)
                {
                    foreach (string str in GetFields())
                    {
                        // Unlike injection metadata, a Get failure here is not caught and
                        // propagates to the caller.
                        dynamic obj = sampleset.Get(str);

                        TBase.AddMetadata(ref metadata, str, obj);
                    }
                }
            }
            return metadata;
        }
    }
}
