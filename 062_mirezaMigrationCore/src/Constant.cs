namespace mireza.Migration.Core
{
    /// <summary>
    /// Fixed characters, service result values and log texts that the connectors compare with or
    /// write.
    /// </summary>
    public static class Constant
    {
        /// <summary>Keys of a failed mail item's source ids (as O365FailedItemHelper stores them).</summary>
        public const string GRAPH_FAILEDITEMRETRY_SOURCE_ID_KEY = O365FailedItemHelper.O365IDs.MESSAGE_ID;
        public const string GRAPH_FAILEDITEMRETRY_SOURCE_PARENT_ID_KEY = O365FailedItemHelper.O365IDs.FOLDER_ID;

        public const string DEBUG_SKIPPING = "Skipping the failed item: its source ids have no '{0}'.";
        public const string TRACE_GRAPH_RETRY = "Retrying failed item '{0}' of folder '{1}' (import '{2}', export '{3}').";

        public static class Character
        {
            public const char DOT = '.';
        }

        /// <summary>Values of the ".tag" field of a Dropbox entry.</summary>
        public static class ServiceResult
        {
            public const string FILE = "file";
        }
    }
}
