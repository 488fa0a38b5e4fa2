/*
 * Holds a string payload with an id, a status and an ApiSuccessError.
 */
namespace openlab2mcds {
    public class ApiAccept {
        public string Payload { get; set; }
        public string Id { get; set; }
        public string Status { get; set; }
        public ApiSuccessError Error { get; set; }
    }
}
