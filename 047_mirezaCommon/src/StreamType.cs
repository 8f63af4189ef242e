using System;

namespace mireza.Common
{
    /// <summary>
    /// Where a downloaded object is held: in memory, in an encrypted temporary file, or in an
    /// encrypted RFC 822 temporary file. The later names are the ones other callers give the same
    /// three kinds (a storage service treats anything but Memory and TempFileRfc822 as TempFile).
    /// </summary>
    public enum StreamType
    {
        Memory,
        TempFile,
        TempFileRfc822,

        MemoryStream = Memory,
        MemoryFile = Memory,
        File = TempFile,
        FileStream = TempFile,
        Data = TempFile,
        Mime = TempFile,
        Archive = TempFile,
        Unknown = TempFile
    }
}
