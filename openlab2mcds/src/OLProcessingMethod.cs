/*
 * Holds a processing method's id, name, version, description and location, plus an OLDataId that
 * pairs a location with a timestamp.
 */
namespace openlab2mcds {
    public class OLProcessingMethod {
        public string MethodId { get; set; }
        public OLDataId DataId { get; set; }
        public string Location { get; set; }
        public string Version { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// OLResult also uses this type for both its DataId and its Id, and the timestamp is kept as a
    /// string.
    /// </summary>
    public class OLDataId {
      public string Location { get; set; }
      public string Timestamp { get; set; }
    }
}
