using mireza.Common;
using mireza.Migration.Core;

namespace PoweredBy.ToolsService
{
    /// <summary>
    /// A stored mapping from a source space (keyed by its id) to the Google Chat space made for it,
    /// with the kind of source it came from. DeleteGoogleSpaces removes the Channel ones.
    /// </summary>
    public class InternalSpaceToSpaceMapping : InternalBase
    {
        /// <summary>Column that GetEntries searches by source space id.</summary>
        public const string SourceSpaceIdColumnName = nameof(SourceSpaceId);

        public InternalSpaceToSpaceMapping()
        {
        }

        public InternalSpaceToSpaceMapping(Configuration configuration, string userId, IDbAccess dbAccess)
            : base(configuration, userId, dbAccess)
        {
        }

        public string SourceSpaceId { get; set; }

        public string SpaceName { get; set; }

        /// <summary>The source's kind as text (a SpaceType name, compared ignoring case).</summary>
        public string Type { get; set; }
    }

    /// <summary>Kinds of source a space mapping can come from.</summary>
    public enum SpaceType
    {
        Channel
    }
}
