/*
 * Holds a single version string.
 */
using Newtonsoft.Json;

namespace openlab2mcds {
    public class OLVersion {
        /// <summary>
        /// Newtonsoft maps the JSON property named "1.0" to Version when serializing and
        /// deserializing.
        /// </summary>
        [JsonProperty("1.0")]
        public string Version { get; set; }
    }
}
