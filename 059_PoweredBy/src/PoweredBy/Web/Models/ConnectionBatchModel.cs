/*
 * Carries one connection batch's configuration id, name, status fields, archive number and tags.
 * Tags can be set from a delimited string when the object is built, and turned back into one
 * string later.
 */
using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PoweredBy.Web.Models
{
    public class ConnectionBatchModel
    {
        public Guid ConfigurationId { get; set; }

        public string BatchName { get; set; }
        public DateTime CreatedOn { get; set; }
        public string EntityType { get; set; }
        public string Status { get; set; }
        public string Phase { get; set; }
        public int Archive { get; set; }

        /// <summary>
        /// Newtonsoft writes this state as its enum name rather than its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public MigrationProcessState CurrentState { get; set; }

        public bool ScanRunning { get; set; }
        public List<string> Tags { get; set; }

        /// <summary>
        /// Null or empty input leaves Tags null, so DelimitedTags later returns null.
        /// </summary>
        public ConnectionBatchModel(string delimitedTags = null, char delimiter = ',')
        {
            if (!string.IsNullOrEmpty(delimitedTags))
            {
                SetTags(delimitedTags, delimiter);
            }
        }

        /// <summary>
        /// Returns null for a null or empty list; otherwise it joins the tags, so x and y with the
        /// default comma give "x,y".
        /// </summary>
        public string DelimitedTags(char delimiter = ',')
            => (Tags == null || Tags.Count == 0) ? null : string.Join(delimiter.ToString(), Tags);

        private void SetTags(string delimited, char delimiter)
        {
            Tags = LineSplitter.SplitNonEmpty(delimited, delimiter);
        }
    }
}
