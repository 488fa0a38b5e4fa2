/*
 * Holds an acquisition method's name and its last modification as an OLAcquired.
 */
namespace openlab2mcds {
    public class OLAcquisitionMethod{
        public string Name { get; set; }
        public OLAcquired LastModification { get; set; }
    }
}
