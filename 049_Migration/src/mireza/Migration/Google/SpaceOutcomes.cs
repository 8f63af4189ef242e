namespace mireza.Migration.Google
{
    /// <summary>
    /// Log texts of the chat space import.
    /// </summary>
    public static class SpaceOutcomes
    {
        /// <summary>{0} = id of the channel whose space could not be created.</summary>
        public const string FailedSpaceCreate = "The Google space for channel {0} could not be created.";
    }
}
