namespace PoweredBy.MigrationInterface.Grpc
{
    /// <summary>
    /// What the browser receives when a licence has been applied: whether it is valid and the
    /// licence check's message.
    /// </summary>
    public class LicenseInfoResultsModel
    {
        public bool LicenseIsValid { get; set; }

        public string LicenseMessage { get; set; }
    }
}
