/*
 * Holds a result's identifiers, loading status, name, description, and its lock and read-only
 * flags, plus acquisition and last modification records as OLAcquired.
 */
namespace openlab2mcds {
    public class OLResult {
        public OLDataId DataId { get; set; }
        public OLDataId Id { get; set; }
        public string LoadingStatus { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public OLAcquired Acquired { get; set; }
        public OLAcquired LastModified { get; set; }
        public bool Locked { get; set; }
        public bool ReadOnly { get; set; }
    }

    /// <summary>
    /// Pairs a user with a modification date string; OLInjection and OLAcquisitionMethod use this
    /// type as well.
    /// </summary>
    public class OLAcquired
    {
      public string User { get; set; }
      public string ModificationDate { get; set; }
    }
}
