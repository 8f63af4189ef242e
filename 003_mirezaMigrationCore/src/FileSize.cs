/*
 * Byte-size constants; the smaller ones are derived from BYTES_1GB when the type is initialized,
 * e.g. BYTES_512MB = 1073741824 / 2 = 536870912.
 */
namespace mireza.Migration.Core
{
    public class FileSize
    {
        public static long BYTES_1GB = 1 * 1024 * 1024 * 1024;
        public static long BYTES_512MB = BYTES_1GB / 2;
        public static long BYTES_256MB = BYTES_1GB / 4;
        public static long BYTES_128MB = BYTES_1GB / 8;
        public static long BYTES_64MB = BYTES_1GB / 16;
        public static long BYTES_32MB = BYTES_1GB / 32;
        public static long BYTES_350MB = 350 * 1024 * 1024;
    }
}
