namespace mireza.Migration.Google
{
    /// <summary>
    /// Log texts of the chat space import (TeamsSpaceImporter); {0}, {1} take the values the callers pass.
    /// </summary>
    public static class LogMessage
    {
        public const string NoImpersonationServiceWrapperFoundSkippingProcessing = "No owner to act as for channel {0}; skipped";
        public const string FailedToCreateSpaceSkipping = "Space for channel {0} could not be created; skipped";
        public const string SpaceDoesntExistSkipping = "Space {0} does not exist; skipped";
        public const string LoadingSpaceMetadataTemplate = "Loading metadata of space {0}";
        public const string FailedToCreateSpaceReaction = "Reaction {0} on message {1} could not be created";
        public const string FoundExistingSpaceTemplate = "Found existing space {0}";
        public const string MemberAlreadyExistsInGoogleSpaceSkipping = "Member already in the space; skipped";
        public const string AddingMemberToGoogleSpace = "Adding member {0} to space {1}";
        public const string FailedToAddMemberToSpaceTemplate = "Member {0} could not be added to space {1}";
        public const string LoadingExistingSpaceRehydrateMessages = "Loading the rehydration messages of existing spaces";
        public const string NoRehydrationIdentifierDataOnMessageSkipping = "Message card {0} carries no rehydration data; skipped";
        public const string FailedToLoadExistingSpaceTeamMessageMappings = "Could not load the existing space to Teams message mappings";
    }
}
