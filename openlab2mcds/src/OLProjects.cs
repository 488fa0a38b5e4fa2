/*
 * Wraps a list of OLProject objects in a Projects property.
 */
using System.Collections.Generic;

namespace openlab2mcds {
    public class OLProjects {
        public  List<OLProject> Projects { get; set; }
    }
}
