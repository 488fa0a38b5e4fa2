/*
 * Holds an error type and details, and is the Error type of ApiAccept, ApiOkList and ApiOkSingle.
 */
namespace openlab2mcds {
    public class ApiSuccessError {
        public string ErrorType { get; set; }
        public string Details { get; set; }
    }
}
