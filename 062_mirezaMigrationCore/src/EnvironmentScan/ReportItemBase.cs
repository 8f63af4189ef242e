/*
 * Common fields of one row in an environment scan report: who exports and imports the item, where
 * it sits, and how big and old it is. The report type is fixed by the constructor and is
 * read-only, while every other field is a plain settable property without checks.
 */
using System;
using MelveVia.Grpc.Common.Models.Enums;

namespace mireza.Migration.Core.EnvironmentScan
{
    public class ReportItemBase
    {
        
        private EnvironmentScanReportType reportType;
        private string importType;
        private string exportUserName;
        private string importUserName;
        private string id;
        /// <summary>
        /// IsFolder reads false until it is set.
        /// </summary>
        private bool isFolder;
        private string owner;
        private string path;
        private string rootFolder;
        /// <summary>
        /// Depth and Size are 64-bit, start at zero and have no range enforced.
        /// </summary>
        private long depth;
        private long size;
        private string itemName;
        /// <summary>
        /// Created and Updated are non-nullable and read as DateTime.MinValue until assigned.
        /// </summary>
        private DateTime created;
        private DateTime updated;
        private bool migrateTopFolder;

        public ReportItemBase(EnvironmentScanReportType reportType)
        {
            // The caller picks the report type here, and no setter exists to change it afterwards.
            this.reportType = reportType;
        }

        public EnvironmentScanReportType ReportType => reportType;

        public string ImportType
        {
            get { return importType; }
            set { importType = value; }
        }

        public string ExportUserName
        {
            get { return exportUserName; }
            set { exportUserName = value; }
        }

        public string ImportUserName
        {
            get { return importUserName; }
            set { importUserName = value; }
        }

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public bool IsFolder
        {
            get { return isFolder; }
            set { isFolder = value; }
        }

        public string Owner
        {
            get { return owner; }
            set { owner = value; }
        }

        public string Path
        {
            get { return path; }
            set { path = value; }
        }

        public string RootFolder
        {
            get { return rootFolder; }
            set { rootFolder = value; }
        }

        public Int64 Depth
        {
            get { return depth; }
            set { depth = value; }
        }

        public Int64 Size
        {
            get { return size; }
            set { size = value; }
        }

        public String ItemName
        {
            get => itemName;
            set => itemName = value;
        }

        public DateTime Created
        {
            get => created;
            set => created = value;
        }

        public DateTime Updated
        {
            get => updated;
            set => updated = value;
        }

        public Boolean MigrateTopFolder
        {
            get => migrateTopFolder;
            set => migrateTopFolder = value;
        }
    }
}
