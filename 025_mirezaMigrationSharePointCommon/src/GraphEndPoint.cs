/*
 * Holds Microsoft Graph request templates as composite format strings whose numbered {n}
 * placeholders callers fill in order. The group, Teams and Chat entries are relative paths that
 * begin with a slash, so they join GRAPH_BETA_BASE_URL, which has no trailing slash. The Planner
 * entries are already complete beta URLs and must not be prefixed again. GraphEndPoint holds one
 * more relative path and has no base URL constant of its own.
 */
namespace mireza.Migration.SharePoint.Common
{
    public static class GraphBetaEndPoint
    {
        public const string GRAPH_BETA_BASE_URL = "https://graph.microsoft.com/beta";

        #region UnifiedGroup

        public const string GET_UNIFIED_GROUP = "/groups/{0}?$select=allowExternalSenders,autoSubscribeNewMembers";
        /// <summary>
        /// {0} is matched by prefix through startswith on each target resource id, so an audit
        /// entry is returned when any of its targets has an id that begins with that value.
        /// </summary>
        public const string AUDIT_LOG_GROUP_ID = "/auditLogs/directoryAudits?$filter=targetResources/any(x: startswith(x/id, '{0}'))";
        #endregion



        #region Teams

        public const string MICROSOFT_TEAM = "/teams";
        public const string CHANNEL_MESSAGES = "/teams/{0}/channels/{1}/messages?$top={2}";
        /// <summary>
        /// {2} is compared with gt, so a message modified exactly at that instant is left out. {3}
        /// sets the page size.
        /// </summary>
        public const string CHANNEL_MESSAGES_DELTA = "/teams/{0}/channels/{1}/messages/delta?$filter=lastModifiedDateTime gt {2}&$top={3}";
        public const string CHANNEL_MESSAGE_REPLIES = "/teams/{0}/channels/{1}/messages/{2}/replies?$top={3}";
        public const string CHANNEL_TABS = "/teams/{0}/channels/{1}/tabs";
        public const string CHANNELS = "/teams/{0}/channels";
        public const string CHANNEL_MEMBERS = "/teams/{0}/channels/{1}/members";
        public const string CHANNEL_FILESYSTEM_INFO = "/teams/{0}/channels/{1}/filesfolder";
        /// <summary>
        /// Timestamp in the same ISO 8601 form that the lastModifiedDateTime filters in this class
        /// compare against.
        /// </summary>
        public const string DELTA_LAST_MODIFIED_DATE = "2002-01-01T00:00:00.000z";
        #endregion

        #region Chat

        /// <summary>
        /// {2} and {3} bound lastModifiedDateTime exclusively at both ends, so a message stamped
        /// exactly on either bound is not returned.
        /// </summary>
        public const string MESSAGES_ACROSS_ALL_CHATS = "/users/{0}/chats/getAllMessages?$top={1}&$filter=lastModifiedDateTime gt {2} and lastModifiedDateTime lt {3}";

        #endregion

        #region Planner

        /// <summary>
        ///     Planner- Create Planner Task
        ///     https://graph.microsoft.com/beta/planner/tasks
        /// </summary>
        public const string CREATE_PLANNER_TASK = "https://graph.microsoft.com/beta/planner/tasks";

        /// <summary>
        ///     https://docs.microsoft.com/en-us/graph/api/planner-get-tasks - Parameter:PlanId
        /// </summary>
        public const string GET_PLANNER_TASKS = "https://graph.microsoft.com/beta/planner/plans/{0}/tasks";

        /// <summary>
        ///     Planner-Get Planner Task - Parameter:TaskId
        /// </summary>
        public const string GET_PLANNER_TASK = "https://graph.microsoft.com/beta/planner/tasks/{0}";

        /// <summary>
        ///     Planner-Update Planner Task - Parameter:TaskId
        /// </summary>
        public const string UPDATE_PLANNER_TASK = "https://graph.microsoft.com/beta/planner/tasks/{0}";

        /// <summary>
        ///     Planner-Update  Planner Task Details - Parameter: TaskId
        /// </summary>
        public const string UPDATE_PLANNER_TASK_DETAILS = "https://graph.microsoft.com/beta/planner/tasks/{0}/details";
        #endregion
    }

    public static class GraphEndPoint
    {
        /// <summary>
        /// {0} fills the users segment, {1} the chat id and {2} the page size.
        /// </summary>
        public const string PRIVATE_CHAT_MESSAGES = "/users/{0}/chats/{1}/messages?$top={2}";
    }
}
