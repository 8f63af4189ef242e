/*
 * Stores and reads per-channel file-system records of type InternalChannelFileSystemInfo through a
 * database accessor. An instance opens the store for one user and checks its schema once.
 * AddUpdateChannel then inserts or merges a record by Id, normalising site URLs through
 * O365GroupHelper.GetSafePrivateSiteUrl. The static reader returns all stored records with
 * non-private channels first.
 */
using mireza.Common;
using mireza.Migration.Core;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.SharePoint.Common
{
    public class ChannelFileSystemInfoHelper
    {
        /// <summary>
        /// The schema check runs here, before any load or save. userId is passed to DbAccessFactory
        /// together with the record type.
        /// </summary>
        public ChannelFileSystemInfoHelper(Configuration configuration, string userId)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));

            _configuration = configuration;
            _dbChannelsFileSystemInfo =
                DbAccessFactory.Create(configuration, typeof(InternalChannelFileSystemInfo), userId);
            _dbChannelsFileSystemInfo.CheckSchema();
        }

        readonly IDbAccess _dbChannelsFileSystemInfo;

        readonly Configuration _configuration;

        public bool AddUpdateChannel(InternalChannelFileSystemInfo internalChannelFileSystemInfo)
        {
            ThrowIf.Argument.IsNull(internalChannelFileSystemInfo, nameof(internalChannelFileSystemInfo));

            // Normalises the caller's object in place, so the argument's SourceWebUrl changes even
            // when an existing record is saved instead.
            internalChannelFileSystemInfo.SourceWebUrl =
                O365GroupHelper.GetSafePrivateSiteUrl(internalChannelFileSystemInfo.SourceWebUrl);

            var currentInternalChannelFileSystemInfo =
                new InternalChannelFileSystemInfo(_configuration, internalChannelFileSystemInfo.UserId);
            // When a record with this Id exists, the stored record is updated rather than
            // replaced. Only DestinationWebUrl is taken from the input, SourceWebUrl fills only an
            // empty stored value, and every other incoming field is discarded.
            if (_dbChannelsFileSystemInfo.Load(
                currentInternalChannelFileSystemInfo, internalChannelFileSystemInfo.Id))
            {
                currentInternalChannelFileSystemInfo.SourceWebUrl =
                    string.IsNullOrEmpty(currentInternalChannelFileSystemInfo.SourceWebUrl)
                    ? internalChannelFileSystemInfo.SourceWebUrl
                    : currentInternalChannelFileSystemInfo.SourceWebUrl;
                currentInternalChannelFileSystemInfo.DestinationWebUrl =
                    O365GroupHelper.GetSafePrivateSiteUrl(internalChannelFileSystemInfo.DestinationWebUrl);
                currentInternalChannelFileSystemInfo.Id = internalChannelFileSystemInfo.Id;
                return _dbChannelsFileSystemInfo.Save(currentInternalChannelFileSystemInfo, true);
            }

            // No stored record: the input itself is saved after its destination URL is normalised
            // too.
            internalChannelFileSystemInfo.DestinationWebUrl =
                O365GroupHelper.GetSafePrivateSiteUrl(internalChannelFileSystemInfo.DestinationWebUrl);
            return _dbChannelsFileSystemInfo.Save(internalChannelFileSystemInfo, true);
        }

        /// <summary>
        /// Static and independent of any instance, so it creates its own accessor and does not run
        /// the constructor's schema check.
        /// </summary>
        public static List<InternalChannelFileSystemInfo> GetChannelsFileSystemInfo(
            Configuration configuration, string userId)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));

            var dbChannel = DbAccessFactory.Create(configuration, typeof(InternalChannelFileSystemInfo), userId);
            // OrderBy is stable: non-private channels (key 0) come first and the rest (key 1)
            // follow, each group keeping the order returned by GetObjects.
            return
                dbChannel.GetObjects<InternalChannelFileSystemInfo>()
                    .OrderBy(channel => channel.IsPrivate == false ? 0 : 1)
                    .ToList();
        }
    }
}
