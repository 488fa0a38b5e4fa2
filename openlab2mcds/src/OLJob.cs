/*
 * Holds a job's id, status and nested error, with a payload left as untyped JSON.
 */
using System.Net.Http;
using Newtonsoft.Json.Linq;


namespace openlab2mcds {
    public class OLJob {
        public string Id { get; set; }
        public string Status { get; set; }
        public OLJobError Error { get; set; }

        /// <summary>
        /// A JToken can hold an object, an array or a value, so the payload's shape is settled by
        /// whoever reads it.
        /// </summary>
        public JToken Payload { get; set; }

        public class OLJobError {
          public string ErrorType { get; set; }
          public string Details { get; set; }
        }
    }
}
