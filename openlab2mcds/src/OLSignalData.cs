/*
 * Holds a signal as lists of x and y values with an x unit and a y label, plus an equidistance
 * flag and an origin and a distance as doubles.
 */
using System.Collections.Generic;

namespace openlab2mcds {
    public class OLSignalData {
      public string xUnit { get; set; }
      public string yLabel { get; set; }
      public List<double> xValues { get; set; }
      public List<double> yValues { get; set; }
      public bool IsEquidistant { get; set; }
      public double Origin { get; set; }
      public double Distance { get; set; }
    }
}
