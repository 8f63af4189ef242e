/*
 * Lists four mail storage kinds: SQLite, encrypted file, system file and memory.
 */
using MelveVia.Grpc.Common.Models;

namespace mireza.Common
{
    public enum IntermediateMailStorage
    {
        Sqlite,
        EncryptedFile,
        SystemFile,
        Memory
    }

}
