using Newtonsoft.Json;
using System;

namespace mireza.Migration.SharePoint.MigrationApi.Models
{
    /// <summary>
    /// A message of a Migration API job's report queue (JSON, decrypted with the job's key).
    /// </summary>
    public class MigrationApiMessage
    {
        public MigrationStatus Event { get; set; }
        public Guid JobId { get; set; }
        public DateTime Time { get; set; }
        public string FileName { get; set; }
        public string ManifestFileName { get; set; }
        public int FilesCreated { get; set; }
        public long BytesProcessed { get; set; }
        public int ObjectsProcessed { get; set; }
        public int TotalErrors { get; set; }
        public int TotalWarnings { get; set; }
        public string Id { get; set; }
        public string ObjectType { get; set; }
        public string Url { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorType { get; set; }
        public string Message { get; set; }
        public string CorrelationId { get; set; }

        public override string ToString() => JsonConvert.SerializeObject(this);
    }

    /// <summary>
    /// One line of a Migration API job's import log.
    /// </summary>
    public class MigrationApiLogParserResult
    {
    }
}
