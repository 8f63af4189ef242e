/*
 * Tracks one large file upload: lookup key, file name, state, start and expiry times, signed URL
 * and object name.
 */
using MelveVia.Grpc.Common.Models.Enums;
using System;

namespace PoweredBy.DataAccess.Models;

public class LargeFileUploadEntry
{
    public Guid Id { get; set; }
    public string LookUpKey { get; set; }
    public string FileName { get; set; }
    public LargeFileUploadState State { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime ExpirationDate { get; set; }
    public string SignedUrl { get; set; }
    public string ObjectName { get; set; }
}
