/*
 * Holds acquisition settings: collision energy, fragmentor voltage, quad gain and multiplier
 * voltage as doubles, a flag for a dynamic fragmentor, and polarity, ionization mode, MS levels,
 * storage mode and scan type as strings.
 */
namespace openlab2mcds {
    public class OLMsAcquisitionDetails {
      public double CollisionEnergy { get; set; }
      public bool FragmentorIsDynamic { get; set; }
      public double FragmentorVoltage { get; set; }
      public string IonPolarity { get; set; }
      public string IonizationMode { get; set; }
      public string MsLevels { get; set; }
      public string SpectrumStorageMode { get; set; }
      public double QuadDetectorGain { get; set; }
      public double QuadElectronMultiplierVoltage { get; set; }
      public string MsScanType { get; set; }
    }
}
