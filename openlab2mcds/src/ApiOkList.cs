/*
 * Generic holder that pairs a list of T payload items with an id, a status and an ApiSuccessError.
 */
using System.Collections.Generic;

namespace openlab2mcds {
    public class ApiOkList<T> {
        public List<T> Payload { get; set; }
        public string Id { get; set; }
        public string Status { get; set; }
        public ApiSuccessError Error { get; set; }
    }
}
