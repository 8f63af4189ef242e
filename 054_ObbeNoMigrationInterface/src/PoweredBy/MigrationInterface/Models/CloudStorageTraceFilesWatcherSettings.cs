/*
 * Plain settings bag for one trace file watch: polling interval, customer and trace type, the
 * names used for bucket paths, migration start information and the file options to watch. Its
 * ApplicationName, CustomerId, TraceType and MigrationStartDate match the arguments of
 * ICloudStorageTraceFilesWatcher.StartWatch, and both TraceFileCloudStorageJob and
 * DispatchMigrationTraceFiles take the whole object.
 */
using System;

namespace PoweredBy.MigrationInterface.Models
{
    public class CloudStorageTraceFilesWatcherSettings
    {
        /// <summary>
        /// Defaults to 300 seconds, that is five minutes; the other fields start at their type
        /// defaults, so TraceType is Unknown and FileToWatch is null until they are set.
        /// </summary>
        private int _intervalInSeconds = 300;
        private string _traceTargetName;
        private CloudStorageTraceType _traceType;
        private Guid _customerId;
        private string _configurationName;
        private string _applicationName;
        private string _domainName;
        private string _parentConfigurationName;
        private string _slaveId;
        /// <summary>
        /// Nullable, so an unset start date can be told apart from any real date;
        /// LastMigrationStartTime below holds its value as a string.
        /// </summary>
        private DateTime? _migrationStartDate;
        private string _lastMigrationStartTime;
        /// <summary>
        /// Null until assigned; reading TempFolderPath on it throws while its Folder is null.
        /// </summary>
        private CloudStorageTraceFileOptions _fileToWatch;

        public int IntervalInSeconds
        {
            get { return _intervalInSeconds; }
            set { _intervalInSeconds = value; }
        }

        public string TraceTargetName
        {
            get { return _traceTargetName; }
            set { _traceTargetName = value; }
        }

        public CloudStorageTraceType TraceType
        {
            get { return _traceType; }
            set { _traceType = value; }
        }

        public Guid CustomerId
        {
            get { return _customerId; }
            set { _customerId = value; }
        }

        public string ConfigurationName
        {
            get { return _configurationName; }
            set { _configurationName = value; }
        }

        public string ApplicationName
        {
            get { return _applicationName; }
            set { _applicationName = value; }
        }

        public string DomainName
        {
            get { return _domainName; }
            set { _domainName = value; }
        }

        public string ParentConfigurationName
        {
            get { return _parentConfigurationName; }
            set { _parentConfigurationName = value; }
        }

        public string SlaveId
        {
            get { return _slaveId; }
            set { _slaveId = value; }
        }

        public DateTime? MigrationStartDate
        {
            get { return _migrationStartDate; }
            set { _migrationStartDate = value; }
        }

        public string LastMigrationStartTime
        {
            get { return _lastMigrationStartTime; }
            set { _lastMigrationStartTime = value; }
        }

        public CloudStorageTraceFileOptions FileToWatch
        {
            get { return _fileToWatch; }
            set { _fileToWatch = value; }
        }
    }
}
