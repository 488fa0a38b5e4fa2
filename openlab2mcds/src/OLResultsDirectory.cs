/*
 * Holds a results folder's path and name.
 */
namespace openlab2mcds {
    public class OLResultsDirectory {
        public string Path { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// The explicit cast copies Path and Name from an OLSubfolder, and a null argument throws a
        /// NullReferenceException.
        /// </summary>
        public static  explicit operator OLResultsDirectory(OLSubfolder subFolder) {
            return new OLResultsDirectory { Path = subFolder.Path, Name = subFolder.Name };
        }
    }
}
