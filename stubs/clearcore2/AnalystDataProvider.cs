// Stand-in for the Clearcore2 WIFF reader (provider part): opens a stand-in WIFF file, which is JSON (see SampleData.cs).
using System.Collections.Generic;
using System.IO;
using Clearcore2.Data.DataAccess.SampleData;
using Newtonsoft.Json;

namespace Clearcore2.Data.AnalystDataProvider
{
    /// <summary>
    /// Keeps the batches opened through it, so that Close closes them all.
    /// </summary>
    public class AnalystWiffDataProvider
    {
        internal List<Batch> Batches = new List<Batch>();

        public void Close()
        {
            foreach(var batch in Batches)
                batch.Closed = true;
            Batches.Clear();
        }
    }

    /// <summary>
    /// Reads a stand-in WIFF file into a batch of samples.
    /// </summary>
    public static class AnalystDataProviderFactory
    {
        public static Batch CreateBatch(string path, AnalystWiffDataProvider provider)
        {
            var batch = JsonConvert.DeserializeObject<Batch>(File.ReadAllText(path));
            provider.Batches.Add(batch);
            return batch;
        }
    }
}
