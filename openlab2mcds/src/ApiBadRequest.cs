/*
 * Holds a code and a message as two plain strings.
 */
namespace openlab2mcds {
    public class ApiBadRequest {
        public string Code { get; set; }
        public string Message { get; set; }
    }
}
