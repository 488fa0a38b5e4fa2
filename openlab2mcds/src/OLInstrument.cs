/*
 * Holds an instrument's id, name and type, all as strings.
 */
namespace openlab2mcds {
    public class OLInstrument {
        public string Id { get; set; }
        public string Name { get; set; }
        public string InstrumentType { get; set; }
    }
}
