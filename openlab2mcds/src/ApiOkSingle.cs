/*
 * Generic holder that pairs a single T payload with an id, a status and an ApiSuccessError.
 */
namespace openlab2mcds {
    public class ApiOkSingle<T> {
        public T Payload { get; set; }
        public string Id { get; set; }
        public string Status { get; set; }
        public ApiSuccessError Error { get; set; }
    }
}
