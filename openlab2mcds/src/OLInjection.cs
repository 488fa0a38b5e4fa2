/*
 * Holds an injection's id, name, sample name and acquisition record, and a volume whose unit is
 * kept as a separate string.
 */
namespace openlab2mcds {
    public class OLInjection {
        public string Id { get; set; }
        public OLAcquired Acquired { get; set; }
        public string Name { get; set; }
        public double Volume { get; set; }
        public string Unit { get; set; }
        public string SampleName { get; set; }

    }
}
