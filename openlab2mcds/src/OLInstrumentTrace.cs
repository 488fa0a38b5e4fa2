/*
 * Holds a trace's id, name, description and OLDetector, which is the same set of properties as
 * OLChromatogram.
 */
namespace openlab2mcds {
    public class OLInstrumentTrace {
      public string Id { get; set; }
      public string Name { get; set; }
      public string Description { get; set; }
      public OLDetector Detector { get; set; }
    }
}
