/*
 * Extends the Box item model with a has_collaborations flag read from JSON; the constants hold the
 * API field names.
 */
using Newtonsoft.Json;

namespace mireza.Migration.Box.Models
{
    public class BoxFile : BoxItem
    {
        public const string FieldCommentCount = "comment_count";
        public const string FieldHasCollaborations = "has_collaborations";

        /// <summary>
        /// Nullable so that a response without has_collaborations leaves null rather than false.
        /// </summary>
        private bool? _has_collaborations;

        [JsonProperty(PropertyName = "has_collaborations")]
        public bool? HasCollaborations
        {
            get { return _has_collaborations; }

            private set { _has_collaborations = value; }
        }
    }
}
