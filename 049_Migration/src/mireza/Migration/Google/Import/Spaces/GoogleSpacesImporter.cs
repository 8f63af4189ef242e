/*
 * Imports exported chat rooms, loaded as InternalSpace objects, into Google Chat spaces on behalf
 * of one import user. The bulk constructor resolves that user's configuration and builds two
 * Hangouts wrappers: one acting as the service account, one acting as the user. It also loads a
 * cached email-to-id map of active accounts and scans the user's existing spaces for rehydration
 * cards, recording which source rooms already have a destination space. ImportGoogleSpaces then
 * handles each exported id in turn: it loads the object, drops the owner from its members, reuses
 * or creates a space, adds memberships, posts the rehydration message unless it is already there,
 * and writes one result row. The per-channel and per-group interface members throw
 * NotSupportedException.
 */
using Google.Apis.HangoutsChat.v1.Data;
using System.Collections.Generic;
using System.Linq;
using mireza.Common;
using NLog;
using mireza.Migration.Core;
using mireza.Migration.Core.InternalObjects;
using mireza.Migration.Google.HangoutApi;
using mireza.Migration.Google.HangoutsApi;

namespace mireza.Migration.Google.Import.Spaces
{
    public class GoogleSpacesImporter : IGoogleSpacesImporter
    {
        private static readonly Logger _logger = LogManager.GetLogger(nameof(GoogleSpacesImporter));

        private readonly Configuration _configuration;
        private readonly IGoogleHangoutsServiceWrapper _hangoutServiceAccountService;
        private readonly IGoogleHangoutsServiceWrapper _hangoutUserService;
        private readonly GoogleAdminService _googleAdminService;
        private readonly IInternalObjectLoader _internalObjectLoader;
        private readonly IImportSpaceMessageBuilder _spaceBuilder;
        private readonly IUserStatistics _userStatistics;

        /// <summary>
        /// Maps an account email to its id, loaded from the admin service cache; it is handed to
        /// BuildSpaceMemberships so member emails can be resolved to accounts.
        /// </summary>
        private Dictionary<string, string> _accountEmailsToId;
        /// <summary>
        /// Keyed by the SourceSpaceId parsed from a rehydration card, which is matched against the
        /// MD5 of an InternalSpace Id. Item1 is the card's LastMessageEntryId and Item2 is the
        /// destination space name. It is created empty so that lookups work even when nothing has
        /// been populated.
        /// </summary>
        private Dictionary<string, System.Tuple<string, string>> _existingSpacesById = new Dictionary<string, System.Tuple<string, string>>();

        /// <summary>
        /// The userId passed to the constructor; it selects the user configuration and scopes the
        /// loader, the database results and the statistics.
        /// </summary>
        private readonly string _importEmail;
        /// <summary>
        /// Address the user-level Hangouts wrapper acts as, built from the import name and the
        /// import domain.
        /// </summary>
        private readonly string _addAsEmail;
        /// <summary>
        /// Address of the exporting user; a member with this email is treated as the owner and
        /// removed before memberships are built.
        /// </summary>
        private readonly string _exportEmail;
        private readonly IDbAccess _dbAccess;


        /// <summary>
        /// Constructor for bulk importing 
        /// </summary>
        public GoogleSpacesImporter(Configuration configuration, string userId, IUserStatistics userStatistics)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(userId, nameof(userId));
            ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));

            _configuration = configuration;
            _userStatistics = userStatistics;
            _importEmail = userId;

            // Matches ImportName against the userId ignoring case; if no entry matches, the
            // constructor throws before any Google service is created.
            var userConfiguration = _configuration.UserConfigurations.FirstOrDefault(x =>
                string.Equals(x.ImportName, _importEmail,
                    System.StringComparison.InvariantCultureIgnoreCase));

            if (userConfiguration == null)
            {
                throw new System.NullReferenceException("could not load user configuration for " + userId);
            }

            _dbAccess = DbAccessFactory.Create(configuration, typeof(InternalSpace), _importEmail, true, false, false);



            _exportEmail = AsUserEmailHelper.ImportExportAsEmailAddress(userConfiguration.ExportName, configuration.ExportDomain, false);

            _addAsEmail = AsUserEmailHelper.ImportExportAsEmailAddress(_importEmail, configuration.ImportDomain, false);


            // The service-account wrapper is used only to post the rehydration message, while the
            // user wrapper creates spaces, adds members and lists existing spaces.
            _hangoutServiceAccountService =
                new GoogleHangoutsServiceWrapper(_configuration, _configuration.ImportGoogleServiceAccountEmail, false);

            _hangoutUserService = new GoogleHangoutsServiceWrapper(_configuration, _addAsEmail, false);

            _googleAdminService = GoogleAdminServiceFactory.GetAdminService(_configuration, _configuration.GMailDomain, _configuration.GMailAdminName, false);

            // Filled before PopulateExistingSpaces and before any import, so membership building
            // always sees the map when this constructor is used.
            _accountEmailsToId =
                _googleAdminService.LoadActiveCachedUsersEmailAndId();

            _internalObjectLoader = new InternalObjectLoader();
            _spaceBuilder = new ImportSpaceMessageBuilder();
            // Must run last, because it needs _hangoutUserService and _spaceBuilder to be set.
            PopulateExistingSpaces();
        }





        /// <summary>
        /// Takes every collaborator ready-made. It does not call PopulateExistingSpaces, so
        /// _existingSpacesById stays empty and each item takes the create-space path.
        /// </summary>
        public GoogleSpacesImporter(Configuration configuration,
            IGoogleHangoutsServiceWrapper hangoutServiceAccountService, IGoogleHangoutsServiceWrapper hangoutUserService,
            GoogleAdminService googleAdminService, IInternalObjectLoader internalObjectLoader,
            IImportSpaceMessageBuilder spaceBuilder, IUserStatistics userStatistics, IDbAccess dbAccess, string userId)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(hangoutServiceAccountService, nameof(hangoutServiceAccountService));
            ThrowIf.Argument.IsNull(hangoutUserService, nameof(hangoutUserService));
            ThrowIf.Argument.IsNull(googleAdminService, nameof(googleAdminService));
            ThrowIf.Argument.IsNull(internalObjectLoader, nameof(internalObjectLoader));
            ThrowIf.Argument.IsNull(spaceBuilder, nameof(spaceBuilder));
            ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));
            ThrowIf.Argument.IsNull(dbAccess, nameof(dbAccess));
            ThrowIf.Argument.IsNull(userId, nameof(userId));

            _configuration = configuration;
            _hangoutServiceAccountService = hangoutServiceAccountService;
            _hangoutUserService = hangoutUserService;
            _googleAdminService = googleAdminService;
            _internalObjectLoader = internalObjectLoader;
            _spaceBuilder = spaceBuilder;
            _userStatistics = userStatistics;
            _dbAccess = dbAccess;
            _importEmail = userId;
        }

        /// <summary>
        /// Failures are isolated per item: an exception for one id is logged, recorded as a 500
        /// result, and the loop moves on. The outer catch only logs, for example when exportedIds
        /// itself is null.
        /// </summary>
        public void ImportGoogleSpaces(List<string> exportedIds)
        {
            try
            {
                foreach (var exportedId in exportedIds)
                {
                    // Declared outside the inner try so that the catch block can report the
                    // message count already read.
                    var numberMessages = 0;
                    var addAsMemberEmail = string.Empty;
                    try
                    {
                        var internalObject = _internalObjectLoader.Load<InternalSpace>(exportedId, _configuration, userId: _importEmail);
                        if (internalObject == null)
                        {
                            // An id that loads nothing is skipped without writing any result row.
                            continue;
                        }
                        numberMessages = internalObject.RehydrationMessages != null ? internalObject.RehydrationMessages.Count : 0;
                        // Only the first member matching the export email is removed; any later
                        // duplicates stay in the list.
                        var owner = internalObject.Members.FirstOrDefault(IsOwner);
                        if (owner != null) internalObject.Members.Remove(owner);

                        // The MD5 of the source Id is the key shared with the cards read by
                        // PopulateExistingSpaces, so both sides must hash the same Id.
                        var exportThreadKey = internalObject.Id.MD5();
                        var createNewSpace = true;
                        // Picks the newest message by CreatedDateTime; the result is null when the
                        // list is null or empty, which forces posting for an existing space.
                        var lastRehydrationMessage = internalObject
                            .RehydrationMessages?.OrderByDescending(x => x.CreatedDateTime).FirstOrDefault();

                        var existingRoom = _existingSpacesById.ContainsKey(exportThreadKey);
                        var destinationSpaceName = string.Empty;

                        // Existing space: the message is skipped only if the stored hash equals
                        // the MD5 of the newest message Id, ignoring case. For example, a stored
                        // "abc" and a computed "ABC" count as equal, so nothing is posted. A
                        // missing hash or no messages leads to appending to the same space.
                        if (existingRoom)
                        {
                            var spaceRehydrationMD5 = _existingSpacesById[exportThreadKey].Item1;
                            if (!string.IsNullOrEmpty(spaceRehydrationMD5) && lastRehydrationMessage != null &&
                                string.Equals(lastRehydrationMessage.Id.MD5(), spaceRehydrationMD5, System.StringComparison.InvariantCultureIgnoreCase))
                            {
                                createNewSpace = false;
                            }
                            destinationSpaceName = _existingSpacesById[exportThreadKey].Item2;
                        }
                        else
                        {
                            // New room: builds the space from the object and keeps the Name
                            // returned by the user wrapper as the destination.
                            var space = _spaceBuilder.BuildSpace(internalObject);
                            destinationSpaceName = _hangoutUserService.CreateSpace(space).Name;
                        }

                        // Also reached when a cached entry holds an empty space name; the item is
                        // recorded as ItemCreationFailed with 500 and nothing else is done for it.
                        if (string.IsNullOrEmpty(destinationSpaceName))
                        {
                            _logger.Error($"Could not create space for [{internalObject.Id}]");

                            if (_dbAccess != null)
                            {
                                ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics,
                                    new[]
                                    {
                                        new BatchResult(
                                            exportedId, (int)System.Net.HttpStatusCode.InternalServerError,
                                            BatchResultErrorMessage.BatchResultErrorMessageCodes.ItemCreationFailed,
                                            $"Could not create space for {exportedId}, with {numberMessages} message(s)", null, null)
                                    }, MessageType.GoogleSpace, _importEmail);
                            }

                            continue;
                        }

                        var members = _spaceBuilder.BuildSpaceMemberships(_configuration, internalObject.Members,
                            _accountEmailsToId);

                        // Memberships are added even when messages are skipped, so members missing
                        // from an existing space are still added.
                        _hangoutUserService.AddSpaceMemberships(destinationSpaceName, members);

                        // Despite its name, this flag decides whether the message is posted, not
                        // whether a space is created.
                        if (createNewSpace)
                        {
                            var spaceMessage =
                                _spaceBuilder.BuildMessage(_configuration, internalObject.RehydrationMessages,
                                    internalObject.Id);
                            // Posted through the service-account wrapper into the space the user
                            // wrapper created or found.
                            _hangoutServiceAccountService.CreateSpaceMessage(spaceMessage, destinationSpaceName);
                        }

                        if (_dbAccess != null)
                        {
                            // Status follows the two flags: a new room gives "Import", an existing
                            // room with posting gives "Import (appended)", and an existing room
                            // without posting gives "Skipped already imported".
                            var status = "Import";
                            if (existingRoom && createNewSpace)
                            {
                                status = "Import (appended)";
                            }

                            if (existingRoom && !createNewSpace)
                            {
                                status = "Skipped already imported";
                            }

                            ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics,
                                new[]
                                {
                                    new BatchResult(
                                        exportedId, (int)System.Net.HttpStatusCode.OK,
                                        status,
                                        $"{status} {exportedId}, {addAsMemberEmail}, {numberMessages} message(s)", null, null)
                                }, MessageType.GoogleSpace, _importEmail);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // A space created before the failure is not removed, so a later run can
                        // find it through its card if the message was posted.
                        _logger.Error(ex, "Failed to import Chat Room {id}", exportedId);
                        if (_dbAccess != null)
                        {
                            ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics,
                                new[]
                                {
                                    new BatchResult(
                                        exportedId, (int)System.Net.HttpStatusCode.InternalServerError,
                                        BatchResultErrorMessage.BatchResultErrorMessageCodes.ItemCreationFailed,
                                        $"Could not create space for {exportedId}, with {numberMessages} message(s)", null, null)
                                }, MessageType.GoogleSpace, _importEmail);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                _logger.Error(ex, "Failed to import spaces");
            }
        }


        /// <summary>
        /// Walks the user's spaces and, within each, the messages returned by GetSpaceMessages. It
        /// looks for the first card whose CardId starts with "user-cards" and parses that card's
        /// header ImageAltText into the source key and last-message id. Each space contributes at
        /// most one entry. An exception stops the scan but keeps the entries gathered so far.
        /// </summary>
        private void PopulateExistingSpaces()
        {
            _logger.Trace("PopulateExistingSpaces");

            try
            {
                foreach (var space in _hangoutUserService.GetSpaces())
                {
                    // Only the messages returned by this single call are inspected, so a card
                    // outside them is not found and that space is treated as unknown.
                    var messages = _hangoutUserService.GetSpaceMessages(space.Name, 25)?.Messages;
                    if (messages != null && messages.Any())
                    {
                        foreach (var message in messages)
                        {
                            if (message.CardsV2 != null && message.CardsV2.Any())
                            {
                                var matchingCard =
                                    message.CardsV2.FirstOrDefault(x => x.CardId != null && x.CardId.StartsWith("user-cards"));

                                if (matchingCard != null)
                                {
                                    var alt = matchingCard.Card?.Header?.ImageAltText;
                                    if (string.IsNullOrEmpty(alt))
                                    {
                                        _logger.Warn(
                                            "The card for rehydration must contain a Header!!! Please v", matchingCard.CardId);
                                        // An empty alt text stops inspection of this space's
                                        // remaining messages instead of moving to the next one.
                                        break;
                                    }

                                    var info = _spaceBuilder.ParseGoogleSpaceRehydrationMessageIdentifier(alt);

                                    // When parsing returns null, the loop continues with the next
                                    // message of the same space.
                                    if (info != null)
                                    {
                                        var rehydratedFromSpace = info.SourceSpaceId;
                                        // When two spaces carry the same source key, the first one
                                        // listed is kept.
                                        if (_existingSpacesById.Keys.Contains(rehydratedFromSpace))
                                        {
                                            break;
                                        }


                                        _existingSpacesById.Add(rehydratedFromSpace,
                                            new System.Tuple<string, string>(info.LastMessageEntryId, space.Name));
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                _logger.Error(ex, "Could not load existing spaces");
            }
        }

        /// <summary>
        /// Google rooms are imported whole by ImportGoogleSpaces; the per-channel and per-team steps belong to
        /// Teams sources (TeamsSpaceImporter).
        /// </summary>
        public void ImportSpaceMessages(string channelId, bool isPrivate, List<string> exportedChatMessageIds)
        {
            // Always throws; Google rooms have no separate channel step here.
            throw new System.NotSupportedException("Channel messages are imported by TeamsSpaceImporter; Google rooms by ImportGoogleSpaces.");
        }

        /// <summary>
        /// Always throws, as does FinalizeSpaceImport; this importer has no group setup or teardown
        /// step.
        /// </summary>
        public void InitializeSpaceImport(InternalO365Group group)
        {
            throw new System.NotSupportedException("Teams groups are imported by TeamsSpaceImporter.");
        }

        public void FinalizeSpaceImport(InternalO365Group group)
        {
            throw new System.NotSupportedException("Teams groups are imported by TeamsSpaceImporter.");
        }

        private bool IsOwner(InternalSpaceMember internalSpaceMember)
        {
            // Case-insensitive so that exports differing only in letter case still identify the
            // owner.
            return System.String.Equals(internalSpaceMember.Email, _exportEmail, System.StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
