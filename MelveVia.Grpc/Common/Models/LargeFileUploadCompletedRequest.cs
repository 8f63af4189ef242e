using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// A large file upload has ended.
    /// </summary>
    public class LargeFileUploadCompletedRequest
    {
        public string Id { get; set; }
        public LargeFileUploadState State { get; set; }
        public string SignedUrl { get; set; }
        public string FileName { get; set; }
    }
}
