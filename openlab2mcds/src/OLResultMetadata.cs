/*
 * Holds a result's location and name, both as strings.
 */
namespace openlab2mcds {
    public class OLResultMetadata {
        public string Location { get; set; }
        public string Name { get; set; }
    }
}
