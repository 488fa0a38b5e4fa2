/*
 * Holds a spectra matrix's id, name, description and OLDetector, with a list of OLSpectrum entries
 * that each give a time and its unit.
 */
using System.Collections.Generic;

namespace openlab2mcds {
    public class OLSpectraMatrix {
      public string Id { get; set; }
      public string Name { get; set; }
      public string Description { get; set; }
      public OLDetector Detector { get; set; }
      public List<OLSpectrum> Spectra { get; set; }
    }

    public class OLSpectrum {
      public double Time { get; set; }
      public string TimeUnit { get; set; }
    }
}
