using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using mireza.Common;

namespace mireza.Migration.Google.Vault
{
    /// <summary>
    /// Represents Drive file metadata.
    /// </summary>
    public class VaultDriveMetadata
    {
        /// <summary>
        /// Null means not yet parsed; the AsDateTime getters cache the parsed value here on first
        /// read.
        /// </summary>
        private DateTime? _dateCreated;
        private DateTime? _dateModified;
        private string _docId;
        private string _hash;
        private string _title;
        private string _author;
        private string _collaborators;
        private string _viewers;
        private string _dateCreatedAsString;
        private string _dateModifiedAsString;
        private string _labels;

        /// <summary>
        /// Drive file id.
        /// </summary>
        [JsonPropertyName("d")]
        public string DocId
        {
            get { return _docId; }
            set { _docId = value; }
        }

        /// <summary>
        /// Drive file hash value.
        /// </summary>
        [JsonPropertyName("h")]
        public string Hash
        {
            get { return _hash; }
            set { _hash = value; }
        }

        /// <summary>
        /// Title of Drive file.
        /// </summary>
        [JsonPropertyName("t")]
        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        /// <summary>
        /// Drive file author.
        /// </summary>
        [JsonPropertyName("a")]
        public string Author
        {
            get { return _author; }
            set { _author = value; }
        }

        /// <summary>
        /// Drive file collaborators.
        /// </summary>

        [JsonPropertyName("c")]
        public string Collaborators
        {
            get { return _collaborators; }
            set { _collaborators = value; }
        }
        [JsonPropertyName("v")]
        public string Viewers
        {
            get { return _viewers; }
            set { _viewers = value; }
        }

        /// <summary>
        /// Created date of Drive file.
        /// </summary>
        [JsonPropertyName("dc")]
        public string DateCreated
        {
            get { return _dateCreatedAsString; }
            set { _dateCreatedAsString = value; }
        }

        /// <summary>
        /// Modified date of Drive file.
        /// </summary>
        [JsonPropertyName("dm")]
        public string DateModified
        {
            get { return _dateModifiedAsString; }
            set { _dateModifiedAsString = value; }

        }

        /// <summary>
        /// Labels with information about file and user choice during migration.
        /// </summary>
        [JsonPropertyName("l")]
        public string Labels
        {
            get { return _labels; }
            set { _labels = value; }
        }

        /// <summary>
        /// Created date of Drive file as date.
        /// </summary>
        [JsonIgnore]
        public DateTime DateCreatedAsDateTime
        {
            get
            {
                if (_dateCreated == null)
                {
                    // The parse runs once; changing DateCreated afterwards does not refresh the
                    // cached value.
                    _dateCreated = ToDateTimeOrDefault(DateCreated);
                }

                return (DateTime)_dateCreated;
            }

        }

        /// <summary>
        /// Modified date of Drive file as date.
        /// </summary>
        [JsonIgnore]
        public DateTime DateModifiedAsDateTime
        {
            get
            {
                if (_dateModified == null)
                {
                    // Cached on first read, so a later change to DateModified is not reflected.
                    _dateModified = ToDateTimeOrDefault(DateModified);
                }

                return (DateTime)_dateModified;

            }

        }

        ///<inheritdoc/>
        public override string ToString()
        {
            // Null fields are left out, so the JSON holds only the short keys that have values.
            var options = new JsonSerializerOptions
            {
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
            };
            var statusJson = JsonSerializer.Serialize(this, options);
            return statusJson;
        }

        /// <summary>
        /// Converts string date value to DateTime.
        /// </summary>
        /// <returns>DateTime signifying date specified in string value.</returns>
        private DateTime ToDateTimeOrDefault(string value)
        {
            DateTime parsedDate;
            // TryParse uses the current culture, so the same text can parse differently on
            // machines with other regional settings.
            var valid = DateTime.TryParse(value, out parsedDate);
            if (valid)
            {
                return parsedDate;
            }

            // Empty, null or unparsable text falls back to the epoch rather than throwing, so
            // callers cannot tell a missing date from a real epoch date.
            return DateTimeUtility.EpochTime;
        }
    }
}
