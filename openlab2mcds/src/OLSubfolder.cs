/*
 * Holds a folder's path and name, and OLResultsDirectory can be cast from it.
 */
namespace openlab2mcds {
    public class OLSubfolder {
        public string Path { get; set; }
        public string Name { get; set; }
    }
}
