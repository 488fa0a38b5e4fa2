/*
 * Models a processing-method folder by its path and name, and that folder's contents as a list of
 * OLSubfolder entries and a list of method entries.
 */
using System.Collections.Generic;

namespace openlab2mcds
{
    public class OLProcessingMethodDirectory
    {
        public string Path { get; set; }
        public string Name { get; set; }
    }

    public class OLProcessingMethodDirectoryContents
    {
        public List<OLSubfolder> Subfolders { get; set; }
        public List<OLMethodsContent> Methods { get; set; }

        /// <summary>
        /// Each method entry has a name, a path and a work area name.
        /// </summary>
        public class OLMethodsContent
        {
            public string Name { get; set; }
            public string Path { get; set; }
            public string WorkAreaName { get; set; }
        }

    }
    
}
