/*
 * Holds the credentials for the shared services login call, with data-contract names that map each
 * property to a camelCase key. The public constructor rejects a null username, password or user
 * application by throwing InvalidDataException. Domain and client device may be null.
 */
using System.IO;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace openlab2mcds
{
    /// <summary>
    /// EmitDefaultValue = false on each member leaves null properties out of the serialized output.
    /// </summary>
    [DataContract]
    public class TLogin
    {
        [DataMember(Name = "username", EmitDefaultValue = false)]
        public string Username { get; set; }

        [DataMember(Name = "domain", EmitDefaultValue = false)]
        public string Domain { get; set; }

        [DataMember(Name = "password", EmitDefaultValue = false)]
        public string Password { get; set; }

        [DataMember(Name = "userApplication", EmitDefaultValue = false)]
        public string UserApplication { get; set; }

        [DataMember(Name = "clientDevice", EmitDefaultValue = false)]
        public string ClientDevice { get; set; }

        /// <summary>
        /// Parameterless constructor used for JSON deserialization; it bypasses the null checks in
        /// the constructor below.
        /// </summary>
        [JsonConstructorAttribute]
        protected TLogin() { }

        public TLogin(string username = default(string), string domain = default(string), string password = default(string), string userApplication = default(string), string clientDevice = default(string))
        {
            if (username == null)
            {
                throw new System.IO.InvalidDataException("The username is a required property for Login and cannot be null");
            }

            this.Username = username;
            if (password == null)
            {
                throw new System.IO.InvalidDataException("The password is a required property for Login and cannot be null");
            }

            this.Password = password;
            if (userApplication == null)
            {
                throw new System.IO.InvalidDataException("The userApplication is a required property for Login and cannot be null");
            }

            this.UserApplication = userApplication;
            // Domain and ClientDevice are optional; TOpenlabInstance.Login passes "" and null
            // here.
            this.Domain = domain;
            this.ClientDevice = clientDevice;

        }
    }
}
