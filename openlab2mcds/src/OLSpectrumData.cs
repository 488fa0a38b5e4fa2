/*
 * Holds a spectrum with the same fields as OLSignalData, except that Distance is an int rather
 * than a double.
 */
using System.Collections.Generic;

namespace openlab2mcds {
    public class OLSpectrumData {
      public string xUnit { get; set; }
      public string yLabel { get; set; }
      public List<double> xValues { get; set; }
      public List<double> yValues { get; set; }
      public bool IsEquidistant { get; set; }
      public double Origin { get; set; }
      public int Distance { get; set; }
    }
}
