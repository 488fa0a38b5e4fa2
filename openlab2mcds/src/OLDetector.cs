/*
 * Describes a detector by name, type, instance number and channel, and links it to an
 * OLInstrumentModule that carries a part number, a serial number and an id.
 */
namespace openlab2mcds {
    public class OLDetector {
      public string Name { get; set; }
      public string DetectorTypeDto { get; set; }
      public int Instance { get; set; }
      public string ChannelName { get; set; }
      public OLInstrumentModule InstrumentModuleDto { get; set; }
    }

    public class OLInstrumentModule {
      public string PartNumber { get; set; }
      public string SerialNumber { get; set; }
      public string Id { get; set; }
    }
}
