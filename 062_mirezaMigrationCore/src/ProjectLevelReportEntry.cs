using System;

namespace mireza.Migration.Core
{
    /// <summary>
    /// One row of the project level report: a user of one run of a project with the result of
    /// the run and the items exported and imported per type.
    /// </summary>
    public class ProjectLevelReportEntry
    {
        public int Batch { get; set; }

        public string ProjectName { get; set; }

        public string ConfigurationName { get; set; }

        public DateTime? MigrationStartDate { get; set; }

        public DateTime? MigrationEndDate { get; set; }

        public MigrationPlatformExport SourcePlatform { get; set; }

        public MigrationPlatformImport DestinationPlatform { get; set; }

        public string UserId { get; set; }

        public MelveVia.Grpc.Common.Models.Enums.ResultStatus ResultStatus { get; set; }

        public string Status { get; set; }

        public DateTime? ExportStartTime { get; set; }

        public DateTime? ExportEndTime { get; set; }

        public TimeSpan? ExportDuration { get; set; }

        public long SizeImported { get; set; }

        public long AppointmentExportFailure { get; set; }

        public long AppointmentExportSuccess { get; set; }

        public long AppointmentImportFailure { get; set; }

        public long AppointmentImportSuccess { get; set; }

        public long ChatMessageImportFailure { get; set; }

        public long ChatMessageImportSuccess { get; set; }

        public long ContactExportFailure { get; set; }

        public long ContactExportSuccess { get; set; }

        public long ContactImportFailure { get; set; }

        public long ContactImportSuccess { get; set; }

        public long DocumentExportFailure { get; set; }

        public long DocumentExportSuccess { get; set; }

        public long DocumentFolderExportFailure { get; set; }

        public long DocumentFolderExportSuccess { get; set; }

        public long DocumentFolderImportFailure { get; set; }

        public long DocumentFolderImportSuccess { get; set; }

        public long DocumentImportFailure { get; set; }

        public long DocumentImportSuccess { get; set; }

        public long EmailExportFailure { get; set; }

        public long EmailExportSuccess { get; set; }

        public long EmailImportFailure { get; set; }

        public long EmailImportSuccess { get; set; }

        public long FolderExportFailure { get; set; }

        public long FolderImportFailure { get; set; }

        public long GroupExportFailure { get; set; }

        public long GroupExportSuccess { get; set; }

        public long GroupImportFailure { get; set; }

        public long GroupImportSuccess { get; set; }

        public long GroupMemberExportFailure { get; set; }

        public long GroupMemberExportSuccess { get; set; }

        public long GroupMemberImportFailure { get; set; }

        public long GroupMemberImportSuccess { get; set; }

        public long OtherExportFailure { get; set; }

        public long OtherExportSuccess { get; set; }

        public long OtherImportFailure { get; set; }

        public long OtherImportSuccess { get; set; }

        public long TaskExportFailure { get; set; }

        public long TaskExportSuccess { get; set; }

        public long TaskImportFailure { get; set; }

        public long TaskImportSuccess { get; set; }

        public long TotalExportFailure { get; set; }

        public long TotalExportSuccess { get; set; }

        public long TotalImportFailure { get; set; }

        public long TotalImportSuccess { get; set; }
    }
}
