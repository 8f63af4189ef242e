/*
 * Wraps a HangoutsChatService bound to one user's email to list, read and create Google Chat
 * spaces, memberships, messages and reactions. One constructor builds the service through
 * GoogleServiceFactory with export and bot flags; the other takes a prebuilt service. Most calls
 * go through ExecuteWithRetry with the shared configuration and a logger tag naming the method.
 * Space setup and member creation call Execute once instead. The list methods follow NextPageToken
 * until it is empty and gather every page. Finalizing an import-mode space posts a raw request
 * through the service's HttpClient inside a retry executor.
 */
using mireza.Migration.Google.HangoutApi;
using Google.Apis.HangoutsChat.v1;
using Google.Apis.HangoutsChat.v1.Data;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Google.Apis.Requests;
using mireza.Migration.Core;
using mireza.Common;
using System.Threading.Tasks;
using mireza.Migration.Google.Import.Spaces;

#pragma warning disable 1591
namespace mireza.Migration.Google.HangoutsApi
{
    public class GoogleHangoutsServiceWrapper : IGoogleHangoutsServiceWrapper
    {
        private readonly Core.Configuration _configuration;
        private Logger _logger = LogManager.GetLogger(nameof(GoogleHangoutsServiceWrapper));

        /// <summary>
        /// Used only in trace messages; the service calls rely on the service built for this email.
        /// </summary>
        private readonly string _userEmail;
        private HangoutsChatService _hangoutsChatService;

        /// <summary>
        /// Validates the arguments, then asks GoogleServiceFactory for a service bound to
        /// userEmail, passing isExport and isBot unchanged. A null configuration or an empty
        /// userEmail throws before any service is built.
        /// </summary>
        public GoogleHangoutsServiceWrapper(Configuration configuration, string userEmail, bool isExport, bool isBot = false)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsEmpty(userEmail, nameof(userEmail));

            _configuration = configuration;
            _userEmail = userEmail;

            GoogleServiceFactory gsf = new GoogleServiceFactory(_configuration);
            _hangoutsChatService = gsf.HangoutsService(userEmail, isExport, isBot);
            _logger.Trace($"GoogleHangoutsServiceWrapper( {nameof(userEmail)} = {userEmail},  {nameof(isExport)} = {isExport},...)");
        }

        /// <summary>
        /// Takes a prebuilt service instead of using the factory. All three arguments are checked,
        /// so _hangoutsChatService is never null when built this way.
        /// </summary>
        public GoogleHangoutsServiceWrapper(Configuration configuration, string userEmail, bool isExport, HangoutsChatService hangoutsService)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsEmpty(userEmail, nameof(userEmail));
            ThrowIf.Argument.IsNull(hangoutsService, nameof(hangoutsService));
            _configuration = configuration;
            _userEmail = userEmail;
            _hangoutsChatService = hangoutsService;
        }

        /// <summary>
        /// Reuses one list request, copying each response's NextPageToken into it until the token
        /// is null or empty. A page with null or no spaces adds nothing, but paging continues.
        /// Example: a token "p2" and then an empty token give two calls and one combined list.
        /// </summary>
        public List<Space> GetSpaces()
        {
            _logger.Trace($"{nameof(GetSpaces)}: {_userEmail}");

            List<Space> spaceAll = new List<Space>();
            var request = _hangoutsChatService.Spaces.List();
            do
            {
                ListSpacesResponse response = request.ExecuteWithRetry(_configuration, logger: $"{nameof(GoogleHangoutsServiceWrapper)}.{nameof(GetSpaces)}");

                if (response.Spaces != null && response.Spaces.Any())
                {
                    spaceAll.AddRange(response.Spaces);
                }

                request.PageToken = response.NextPageToken;
            } while (!string.IsNullOrEmpty(request.PageToken));
            _logger.Trace($"{nameof(GetSpaces)}:  Total Count = {spaceAll.Count} - {_userEmail}");
            return spaceAll;
        }

        public Space GetSpace(string spaceName)
        {
            ThrowIf.Argument.IsEmpty(spaceName, nameof(spaceName));
            _logger.Trace($"{nameof(GetSpace)}: ({nameof(spaceName)} = {spaceName})");
            return _hangoutsChatService.Spaces.Get(spaceName).ExecuteWithRetry(_configuration, logger: $"{nameof(GoogleHangoutsServiceWrapper)}.{nameof(GetSpace)}");
        }

        /// <summary>
        /// Returns one page only; the caller passes the response's NextPageToken back as
        /// nextPageToken to get the next one.
        /// </summary>
        public ListMessagesResponse GetSpaceMessages(string spaceName, int pageSize = 1000, string orderby = "createTime DESC", string nextPageToken = "")
        {
            ThrowIf.Argument.IsEmpty(spaceName, nameof(spaceName));
            _logger.Trace($"{nameof(GetSpaceMessages)}: ({nameof(pageSize)} = {pageSize},  {nameof(spaceName)} = {spaceName}, {nameof(nextPageToken)} = {nextPageToken})");
            var request = _hangoutsChatService.Spaces.Messages.List(spaceName);

            // Only values from 1 to 1000 are applied; 0, a negative number or 1500 leaves PageSize
            // unset on the request.
            if (pageSize > 0 && pageSize < 1001)
            {
                request.PageSize = pageSize;
            }

            // The default "createTime DESC" sorts newest first; an empty string leaves the order
            // unset.
            if (!string.IsNullOrEmpty(orderby))
            {
                request.OrderBy = orderby;
            }

            if (!string.IsNullOrEmpty(nextPageToken))
            {
                request.PageToken = nextPageToken;
            }

            return request.ExecuteWithRetry(_configuration, logger: $"{nameof(GoogleHangoutsServiceWrapper)}.{nameof(GetSpaceMessages)}");
        }

        /// <summary>
        /// Uses the same paging loop as GetSpaces to collect one space's memberships across all
        /// pages.
        /// </summary>
        public List<Membership> GetSpaceMembers(string spaceName)
        {
            ThrowIf.Argument.IsEmpty(spaceName, nameof(spaceName));
            _logger.Trace($"{nameof(GetSpaceMembers)}: ({nameof(spaceName)} = {spaceName})");

            List<Membership> membershipList = new List<Membership>();
            var request = _hangoutsChatService.Spaces.Members.List(spaceName);
            do
            {
                var memberShip = request.ExecuteWithRetry(_configuration, logger: $"{nameof(GoogleHangoutsServiceWrapper)}.{nameof(GetSpaceMembers)}");

                if (memberShip.Memberships != null && memberShip.Memberships.Any())
                {
                    membershipList.AddRange(memberShip.Memberships);
                }

                request.PageToken = memberShip.NextPageToken;
            } while (!string.IsNullOrEmpty(request.PageToken));

            _logger.Trace($"{nameof(GetSpaceMembers)}: memberShipResult.Count = {membershipList.Count} - Space = {spaceName}");
            return membershipList;
        }

        /// <summary>
        /// Sends the space and its initial memberships in one setup request, run once through
        /// Execute without the retry helper.
        /// </summary>
        public Space SetupSpace(Space space, List<Membership> memberships)
        {
            ThrowIf.Argument.IsNull(space, nameof(space));
            ThrowIf.Argument.IsNull(memberships, nameof(memberships));
            _logger.Trace($"{nameof(SetupSpace)}: ({nameof(space)} = {space.Name},  {nameof(memberships)} Count = {memberships.Count})");
            SetUpSpaceRequest requestBody = new SetUpSpaceRequest()
            {
                Space = space,
                Memberships = memberships
            };

            return _hangoutsChatService.Spaces.Setup(requestBody).Execute();
        }

        public Space CreateSpace(Space body)
        {
            ThrowIf.Argument.IsNull(body, nameof(body));
            _logger.Trace($"{nameof(CreateSpace)}: ({nameof(body)} = {body.DisplayName})");
            return _hangoutsChatService.Spaces.Create(body).ExecuteWithRetry(_configuration, logger: $"{nameof(GoogleHangoutsServiceWrapper)}.{nameof(CreateSpace)}");
        }

        /// <summary>
        /// Makes a single create call with plain Execute. membership.Member must be non-null,
        /// because the trace reads its Name and Type before the call.
        /// </summary>
        public Membership AddSpaceMember(string spaceName, Membership membership)
        {
            ThrowIf.Argument.IsEmpty(spaceName, nameof(spaceName));
            ThrowIf.Argument.IsNull(membership, nameof(membership));
            _logger.Trace($"{nameof(AddSpaceMember)}: ({nameof(membership)}(Name = {membership.Member.Name}, Type={membership.Member.Type}),  {nameof(spaceName)} = {spaceName})");
            return _hangoutsChatService.Spaces.Members.Create(membership, spaceName).Execute();
        }

        /// <summary>
        /// Adds members one at a time, and a failed member is logged and skipped. The returned list
        /// holds only successful creations, so it may be shorter than the input; an empty input
        /// returns an empty list.
        /// </summary>
        public List<Membership> AddSpaceMemberships(string spaceName, List<Membership> membership)
        {
            ThrowIf.Argument.IsEmpty(spaceName, nameof(spaceName));
            ThrowIf.Argument.IsNull(membership, nameof(membership));
            List<Membership> newMemberShips = new List<Membership>();
            foreach (Membership memberShip in membership)
            {
                try
                {
                    _logger.Trace($"{nameof(AddSpaceMember)}: ({nameof(membership)}(Name = {memberShip.Member.Name}, Type={memberShip.Member.Type}),  {nameof(spaceName)} = {spaceName})");
                    var result = _hangoutsChatService.Spaces.Members.Create(memberShip, spaceName).Execute();
                    newMemberShips.Add(result);
                }
                catch (Exception exc)
                {
                    _logger.Error(exc, $"Error on {nameof(AddSpaceMemberships)}()");
                }
            }
            return newMemberShips;
        }

        public Message CreateSpaceMessage(Message message, string spaceName)
        {
            ThrowIf.Argument.IsNull(message, nameof(message));
            ThrowIf.Argument.IsEmpty(spaceName, nameof(spaceName));
            _logger.Trace($"{nameof(CreateSpaceMessage)}: ({nameof(spaceName)} = {spaceName})");
            return _hangoutsChatService.Spaces.Messages.Create(message, spaceName).ExecuteWithRetry(_configuration, logger: $"{nameof(GoogleHangoutsServiceWrapper)}.{nameof(CreateSpaceMessage)}");

        }

        /// <summary>
        /// When isReply is true, REPLYMESSAGEORFAIL is selected; otherwise the reply option is left
        /// unspecified. metadata becomes the request's MessageId, which GetSpaceMessageByMetadata
        /// later uses to fetch the same message.
        /// </summary>
        public Message CreateSpaceMessageWithMetadata(Message message, string spaceName, string metadata, bool isReply = false)
        {
            ThrowIf.Argument.IsNull(message, nameof(message));
            ThrowIf.Argument.IsEmpty(spaceName, nameof(spaceName));
            ThrowIf.Argument.IsEmpty(metadata, nameof(metadata));
            _logger.Trace($"{nameof(CreateSpaceMessageWithMetadata)}: ({nameof(spaceName)} = {spaceName}, {nameof(metadata)} = {metadata})");

            var messageReplyOption = isReply ? SpacesResource.MessagesResource.CreateRequest.MessageReplyOptionEnum.REPLYMESSAGEORFAIL : SpacesResource.MessagesResource.CreateRequest.MessageReplyOptionEnum.MESSAGEREPLYOPTIONUNSPECIFIED;

            var createRequest = _hangoutsChatService.Spaces.Messages.Create(message, spaceName);
            createRequest.MessageReplyOption = messageReplyOption;
            createRequest.MessageId = metadata;

            return createRequest.ExecuteWithRetry(_configuration, logger: $"{nameof(GoogleHangoutsServiceWrapper)}.{nameof(CreateSpaceMessageWithMetadata)}");
        }

        /// <summary>
        /// Builds the message resource name from the bare space id and the metadata id. Example:
        /// spaceName "AAA" and metadata "m1" give "spaces/AAA/messages/m1".
        /// </summary>
        public Message GetSpaceMessageByMetadata(string spaceName, string metadata)
        {
            ThrowIf.Argument.IsEmpty(spaceName, nameof(spaceName));
            ThrowIf.Argument.IsEmpty(metadata, nameof(metadata));
            _logger.Trace($"{nameof(GetSpaceMessageByMetadata)}: ({nameof(metadata)} = {metadata}, {nameof(spaceName)} = {spaceName})");

            var messageName = "spaces/" + spaceName + "/messages/" + metadata;
            var request = _hangoutsChatService.Spaces.Messages.Get(messageName);
            return request.ExecuteWithRetry(_configuration, logger: $"{nameof(GoogleHangoutsServiceWrapper)}.{nameof(GetSpaceMessageByMetadata)}");
        }

        /// <summary>
        /// Calls API to complete the space import process. This API is used to complete space import process.
        /// Calling 'Spaces.Complete' API will result in the the transition of the space from the 'space import mode' to the 'regular mode'.
        /// </summary>
        public async Task<string> FinalizeImportModeSpace(string spaceName, int retryCount = 5)
        {
            ThrowIf.Argument.IsEmpty(spaceName, nameof(spaceName));

            // Runs the call through RetryExecuterBase, built with retryCount and two fixed
            // settings. Each attempt calls FinalizeImportModeSpaceExecute, which throws on a
            // non-success status.
            var actionResult = await new RetryExecuterBase(new RetryExecuterManualConfiguration(retryCount, 120000, 10000))
                .Execute(() => FinalizeImportModeSpaceExecute(spaceName), nameof(FinalizeImportModeSpace), null, false);

            return actionResult;
        }

        /// <summary>
        /// Finalize space import mode and convert to active space
        /// </summary>
        private async Task<string> FinalizeImportModeSpaceExecute(string spaceName)
        {
            // spaceName is inserted whole after v1/, so here it is the full resource name.
            // Example: "spaces/AAA" yields .../v1/spaces/AAA:completeImport.
            String URI = $"https://chat.googleapis.com/v1/{spaceName}:completeImport";
            // Posts with no body through the service's own HttpClient, so neither the generated
            // request types nor ExecuteWithRetry are used.
            var response = await _hangoutsChatService.HttpClient.PostAsync(URI, content: null);

            // The body is read before the status check so that the failure message can include it;
            // on success the raw body is returned.
            var responseContent = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new System.Net.Http.HttpRequestException($"Call Complete Import Failed: (SpaceName = {spaceName}, Status = {response.StatusCode}, Content = {responseContent})");
            }

            return responseContent;
        }

        /// <summary>
        /// Create a new reaction to a message. Only unicode emojis are supported.
        /// </summary>
        public Reaction CreateSpaceMessageReaction(Reaction reaction, string messageId)
        {
            // messageId is passed as the parent of the new reaction; a null reaction or an empty
            // messageId throws before the call.
            ThrowIf.Argument.IsNull(reaction, nameof(reaction));
            ThrowIf.Argument.IsEmpty(messageId, nameof(messageId));

            return _hangoutsChatService.Spaces.Messages.Reactions.Create(reaction, messageId).ExecuteWithRetry(_configuration, logger: $"{nameof(GoogleHangoutsServiceWrapper)}.{nameof(CreateSpaceMessageReaction)}");
        }
    }
}
