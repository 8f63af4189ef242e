using Newtonsoft.Json;

namespace mireza.Migration.Box.Models
{
    /// <summary>
    /// Contains definitions for each of the fields in a Box Entity object.
    /// </summary>
    public class BoxEntity
    {
        private string _id;
        private string _type;

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>
        /// The id.
        /// </value>
        [JsonProperty("id")]
        public string Id
        {
            get
            {
                return this._id;
            }

            set
            {
                this._id = value;
            }
        }

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        [JsonProperty("type")]
        public string Type
        {
            get
            {
                return this._type;
            }

            // Type is filled only by deserialization. Id keeps a public setter so code can
            // reassign it.
            private set
            {
                this._type = value;
            }
        }
    }
}
