/*
 * Holds one custom field as a name and value pair of strings.
 */
namespace openlab2mcds {
    public class OLSampleCustomField {
        
        public string Name { get; set; }

        public string Value { get; set; }
    }

}
