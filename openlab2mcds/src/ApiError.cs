/*
 * Holds an error text and an error code, both as strings.
 */
namespace openlab2mcds {
    public class ApiError {
        public string Error { get; set; }
        public string ErrorCode { get; set; }
    }
}
