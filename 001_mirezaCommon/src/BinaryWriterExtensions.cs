/*
 * Adds WriteLine overloads to BinaryWriter that write raw bytes and then CR LF; strings go out as
 * UTF-8 bytes without the length prefix BinaryWriter.Write(string) adds.
 */
namespace mireza.Common
{
    using System.IO;
    using System.Text;

    public static class BinaryWriterExtensions
    {
        public static readonly byte[] EOL = Encoding.UTF8.GetBytes("\r\n");

        public static void WriteLine(this BinaryWriter bw, byte[] ba)
        {
            bw.Write(ba);
            bw.Write(EOL);
        }

        public static void WriteLine(this BinaryWriter bw, string str)
        {
            bw.Write(Encoding.UTF8.GetBytes(str));
            bw.Write(EOL);
        }
        public static void WriteLine(this BinaryWriter bw)
        {
            bw.Write(EOL);
        }
    }
}
