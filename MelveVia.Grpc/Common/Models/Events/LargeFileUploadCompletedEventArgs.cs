using System;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models.Events
{
    /// <summary>
    /// A large file upload that the primary service ran for the portal has ended.
    /// </summary>
    public class LargeFileUploadCompletedEventArgs : EventArgs
    {
        public string Id { get; set; }
        public LargeFileUploadState State { get; set; }
        public string SignedUrl { get; set; }
        public string FileName { get; set; }
    }
}
