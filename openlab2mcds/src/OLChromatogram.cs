/*
 * Holds a chromatogram's id, name and description, along with an OLDetector.
 */
namespace openlab2mcds {
    public class OLChromatogram {
      public string Id { get; set; }
      public string Name { get; set; }
      public OLDetector Detector { get; set; }
      public string Description { get; set; }
    }
}
