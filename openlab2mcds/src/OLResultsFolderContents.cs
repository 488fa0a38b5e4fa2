/*
 * Lists a results folder's OLSubfolder entries and its OLResultMetadata entries.
 */
using System.Collections.Generic;

namespace openlab2mcds {
    public class OLResultsFolderContents {
        public List<OLSubfolder> Subfolders { get; set; }
        public List<OLResultMetadata> Results { get; set; }
    }
}
