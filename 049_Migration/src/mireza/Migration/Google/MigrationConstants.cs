namespace mireza.Migration.Google
{
    /// <summary>
    /// Reasons put on batch results (200 created, 201 already present, 500 failed) and the stop title.
    /// </summary>
    public static class MigrationConstants
    {
        public const string BatchRequestOKMessage = "OK";
        public const string BatchRequestCreatedMessage = "Created";
        public const string BatchRequestErrorMessage = "Error";
        public const string ImportStoppedByUserTitle = "Import stopped by the user";
    }
}
