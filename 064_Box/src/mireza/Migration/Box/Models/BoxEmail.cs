using Newtonsoft.Json;

namespace mireza.Migration.Box.Models
{
#pragma warning disable CA1711 // Identifiers should not have incorrect suffix
    /// <summary>
    /// Both setters are private, so values arrive only through JSON deserialization, which uses the
    /// JsonProperty attributes.
    /// </summary>
    public class BoxEmail
#pragma warning restore CA1711 // Identifiers should not have incorrect suffix
    {
        /// <summary>
        /// The value <c>access</c>.
        /// </summary>
        public const string FieldAccess = "access";

        /// <summary>
        /// The value <c>email</c>.
        /// </summary>
        public const string FieldEmail = "email";

        private string _access;
        private string _address;

        /// <summary>
        /// Gets the access.
        /// </summary>
        /// <value>
        /// The acesss.
        /// </value>
        [JsonProperty(BoxEmail.FieldAccess)]
        public string Acesss
        {
            get
            {
                return this._access;
            }

            private set
            {
                this._access = value;
            }
        }

        /// <summary>
        /// Gets the address.
        /// </summary>
        /// <value>
        /// The address.
        /// </value>
        [JsonProperty(BoxEmail.FieldEmail)]
        public string Address
        {
            get
            {
                return this._address;
            }

            private set
            {
                this._address = value;
            }
        }
    }
}
