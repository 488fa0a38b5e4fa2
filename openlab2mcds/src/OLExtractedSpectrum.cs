/*
 * Holds an extracted spectrum's id, name, description and OLDetector, with a time, the time's unit
 * as a string, and acquisition details.
 */
namespace openlab2mcds {
    public class OLExtractedSpectrum {
      public string Id { get; set; }
      public string Name { get; set; }
      public string Description { get; set; }
      public OLDetector Detector { get; set; }
      public double Time { get; set; }
      public string TimeUnit { get; set; }
      public OLMsAcquisitionDetails MsAcquisitionDetails { get; set; }
    }
}
