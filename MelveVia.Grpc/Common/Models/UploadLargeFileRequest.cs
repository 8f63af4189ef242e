using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// Asks the primary to store a large file (and optionally delete the local copy).
    /// </summary>
    public class UploadLargeFileRequest
    {
        public string FilePath { get; set; }
        public string LookUpKey { get; set; }
        public string FileName { get; set; }
        public bool DeleteFileAfterUpload { get; set; }
    }
}
