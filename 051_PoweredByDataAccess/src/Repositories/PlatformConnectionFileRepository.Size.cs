namespace PoweredBy.DataAccess.Repositories
{
    public partial class PlatformConnectionFileRepository
    {
        private const string GET_PLATFORM_CONNECTION_FILE_SIZE_SP = "GetPlatformConnectionFileSize";

        /// <summary>
        /// Null when the connection has no file.
        /// </summary>
        public long? GetConnectionFileSize(int connectionId)
        {
            return ExecuteScalar<long?>(GET_PLATFORM_CONNECTION_FILE_SIZE_SP, new { ConnectionId = connectionId });
        }
    }
}
