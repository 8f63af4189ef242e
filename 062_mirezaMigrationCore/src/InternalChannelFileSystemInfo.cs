/*
 * Record describing a channel's file location: display name, source and destination web URLs,
 * description, a privacy flag and a creation time. The two-argument constructor passes name to the
 * base as the userId, which sets UserId and builds a storage accessor. The parameterless
 * constructor sets neither.
 */
using System;
using JetBrains.Annotations;
using Microsoft.Extensions.Logging;

namespace mireza.Migration.Core
{
    public class InternalChannelFileSystemInfo : InternalBase
    {
        public InternalChannelFileSystemInfo([NotNull] Configuration configuration, [NotNull] string name)
            : base(configuration, name)
        {
        }

        public InternalChannelFileSystemInfo()
        {
        }

        [NotNull]
        public string DisplayName { get; set; } = string.Empty;

        [NotNull]
        public string SourceWebUrl { get; set; } = string.Empty;

        [NotNull]
        public string DestinationWebUrl { get; set; } = string.Empty;

        [NotNull]
        public string Description { get; set; } = string.Empty;


        public bool IsPrivate { get; set; }

        public DateTimeOffset? CreatedDateTime { get; set; }
    }
}
