using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// Where a large file upload stands, and its link once stored.
    /// </summary>
    public class UploadLargeFileStatus
    {
        public Guid Id { get; set; }
        public LargeFileUploadState State { get; set; }
        public string FileName { get; set; }
        public string SignedUrl { get; set; }
    }
}
