/*
 * Holds a project with an int id, a name, a group id and a root path, plus creation and last
 * modification details whose dates are kept as strings.
 */
namespace openlab2mcds {
    public class OLProject {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Date { get; set; }
        public string CreatedBy { get; set; }
        public string LastModificationDate { get; set; }
        public string LastModificationBy { get; set; } 
        public string GroupId { get; set; }
        public string RootPath { get; set; }
    }
}
