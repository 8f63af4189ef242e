namespace mireza.Migration.Google
{
    /// <summary>
    /// Outcomes of the chat space import recorded as item results.
    /// </summary>
    public static class StatusInformation
    {
        public const string CreatedSpaceAndUpdatedRehydrationTemplate = "Created space and updated rehydration message";
        public const string FILED_ALREADY_EXISTS = "Already exists";

        /// <summary>{0} = space unique name, {1} = number of existing messages.</summary>
        public const string FailedSpaceToCreateTeamTemplate = "Space for '{0}' could not be created ({1} existing messages)";

        /// <summary>Start of the card id of a rehydration message (cards are "{platform}_{id}").</summary>
        public const string SPACE_REHYDRTION_MESSAGE_HEADER = "MSTeams";
    }
}
