using System.Collections.Generic;
using mireza.Common;
using mireza.Migration.Core;
using Dropbox.Api.Files;
using Dropbox.Api.Team;
using NLog;
using Polly;

namespace mireza.Migration.Dropbox
{
    /// <summary>
    /// Manages write methods for accessing Dropbox
    /// </summary>
    public class DropboxServiceWriter : DropboxService, IDropboxServiceWriter
    {
        /// <summary>
        /// AceItems cached for Dropbox
        /// </summary>
        private Dictionary<string, List<AclItem>> _aceItemCache = new Dictionary<string, List<AclItem>>();

        /// <summary>
        /// The Logging Handler
        /// </summary>
        private static readonly Logger Log = LogManager.GetLogger("DropboxServiceWriter");

        /// <summary>
        /// Initializes a new instance of the <see cref="DropboxServiceWriter"/> class.
        /// </summary>
        /// <param name="dropboxServiceInitArgs">The Dropbox Account</param>
        public DropboxServiceWriter(IDropboxServiceInitArgs dropboxServiceInitArgs) : base(dropboxServiceInitArgs)
        { 
        }

        /// <summary>
        /// Gets the users.
        /// </summary>
        /// <param name="membersListArg">The members list argument.</param>
        /// <returns></returns>
        public List<TeamMemberInfo> GetUsers(MembersListArg membersListArg)
        {
            // A null argument is rejected before any tracing or service call.
            ThrowIf.Argument.IsNull(membersListArg, nameof(membersListArg));
            DropboxHelper.OutputArgumentsToTrace(membersListArg);
            var usersToReturn = new List<TeamMemberInfo>(); 
            var members = MainPolicy.Execute(ctx => TeamClient.Team.MembersListAsync(membersListArg).Result, new Context("Getting members list from Dropbox"));
            // If the first page is null an empty list is returned; continuation pages are not
            // null-checked.
            if (members != null)
            {
                usersToReturn.AddRange(members.Members);
                while (members.HasMore)
                {
                    // Each continuation page runs under the same policy as the first, so a failing
                    // page is retried on its own without restarting the listing.
                    members = MainPolicy.Execute(ctx => TeamClient.Team.MembersListContinueAsync(members.Cursor).Result, new Context("Getting members list from Dropbox"));
                    usersToReturn.AddRange(members.Members);
                }
            }

            return usersToReturn;
        }

        /// <summary>
        /// Exports the specified dropbox service argument.
        /// </summary>
        /// <param name="dropboxServiceArg">The dropbox service argument.</param>
        /// <param name="exportArg">The export argument.</param>
        /// <returns></returns>
        public global::Dropbox.Api.Stone.IDownloadResponse<ExportResult> Export(DropboxClientArgs dropboxServiceArg, ExportArg exportArg)
        {
            // A new client is built from the given args on each call, so the member and path root
            // used apply to this export only.
            return MainPolicy.Execute(ctx => Client(dropboxServiceArg).Files.ExportAsync(exportArg).Result, new Context("Exporting file from Dropbox"));
        }
    }
}
