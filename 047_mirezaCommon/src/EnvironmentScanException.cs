namespace mireza.Common
{
    /// <summary>
    /// An environment scan step (report upload, scan database, importing its items) failed.
    /// Written by data for 060 EnvironmentScanReportProcessor and 052's environment scan service.
    /// </summary>
    [Serializable]
    public class EnvironmentScanException : Exception
    {
        public EnvironmentScanException()
        {
        }

        public EnvironmentScanException(string message) : base(message)
        {
        }

        public EnvironmentScanException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
