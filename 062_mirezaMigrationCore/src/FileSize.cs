namespace mireza.Migration.Core
{
    /// <summary>
    /// Converts MB to Bytes
    /// </summary>
    /// <remarks>
    /// This converts MB to Bytes because some API take integers and 2GB in Bytes is greater
    /// int.maxvalue which would stop the compile process
    /// </remarks>
    public class FileSize
    {
        public static long BYTES_1GB = 1073741824;
        /// <summary>
        /// (0.5 * 1024 * 1024 * 1024) bytes
        /// </summary>
        public static long BYTES_512MB = BYTES_1GB / 2;
        /// <summary>
        /// (0.25 * 1024 * 1024 * 1024) bytes
        /// </summary>
        public static long BYTES_256MB = BYTES_1GB / 4;
        /// <summary>
        /// (0.125 * 1024 * 1024 * 1024) bytes
        /// </summary>
        public static long BYTES_128MB = BYTES_1GB / 8;
        /// <summary>
        /// (0.0625 * 1024 * 1024 * 1024) bytes
        /// </summary>
        public static long BYTES_64MB = BYTES_1GB / 16;
        /// <summary>
        /// (0.03125 * 1024 * 1024 * 1024) bytes
        /// </summary>
        public static long BYTES_32MB = BYTES_1GB / 32;
        /// <summary>
        /// (350 * 1024 * 1024) bytes
        /// </summary>
        public static long BYTES_350MB = 350 * 1024 * 1024;
    }
}
