/*
 * Tracks one file or directory path within a compression job: its kind, outcome, retry count and
 * when work on it started.
 */
using MelveVia.Grpc.Common.Models;
using System;

namespace PoweredBy.Common.FileCompressionManager
{
    public class FileCompressionItem
    {
        public string ItemID { get; set; }
        public FileCompressionItemType ItemType { get; set; }
        public FileCompressionItemStatus Status { get; set; }
        public int RetryCount { get; set; }
        public DateTime WorkStarted { get; set; }
    }
}
