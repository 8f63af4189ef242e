/*
 * Holds the aggregate totals that file scan reports share across sources: a time range, root
 * folder owners, unique versus total counts of folders, files and permissions, unique and total
 * sizes, and counts of skipped files, errors, limitations and external permissions. Derived report
 * classes use the copy constructor to start from an existing set of totals and then add their own
 * source-specific counts.
 */
using System;
using System.Collections.Generic;

namespace mireza.Migration.Core.EnvironmentScan
{
    public class FileReportDataBase
    {

        public DateTime? From { get; set; }
        public DateTime? To { get; set; }
        public Dictionary<string, string> RootFolderOwner { get; set; }

        public long UniqueFolderCount {get;set;}
        public long UniqueFileCount {get;set;}
        public long TotalFolderCount { get; set; }
        public long TotalFileCount { get; set; }
        public long TotalPermissionCount { get; set; }
        public long UniquePermissionCount { get; set; }

        public long UniqueFileSize { get; set; }
        public long TotalFileSize { get; set; }
        
        public bool IsOffice365LimitMet { get; set; }

        public long TotalSkippedFilesCount { get; set; }
        public long ErrorCount { get; set; }
        public long LimitationCount { get; set; }
        public long TotalExternalPermissionCount { get; set; }

        /// <summary>
        /// Starts RootFolderOwner as an empty dictionary so callers can add owners without a null
        /// check.
        /// </summary>
        public FileReportDataBase()
        {
            RootFolderOwner = new Dictionary<string, string>();
        }

        /// <summary>
        /// Copies all sixteen properties declared here, but RootFolderOwner is the same dictionary
        /// instance, so an owner added through the copy also appears in baseData. Properties of a
        /// derived baseData are not copied, and a null baseData throws NullReferenceException at
        /// the first read.
        /// </summary>
        public FileReportDataBase(FileReportDataBase baseData)
        {
            From = baseData.From;
            To = baseData.To;
            RootFolderOwner = baseData.RootFolderOwner;

            UniqueFileCount = baseData.UniqueFileCount;
            UniqueFolderCount = baseData.UniqueFolderCount;
            TotalFileCount = baseData.TotalFileCount;
            TotalFolderCount = baseData.TotalFolderCount;
            TotalPermissionCount = baseData.TotalPermissionCount;
            UniquePermissionCount = baseData.UniquePermissionCount;

            UniqueFileSize = baseData.UniqueFileSize;
            TotalFileSize = baseData.TotalFileSize;
            IsOffice365LimitMet = baseData.IsOffice365LimitMet;

            ErrorCount = baseData.ErrorCount;
            LimitationCount = baseData.LimitationCount;

            TotalSkippedFilesCount = baseData.TotalSkippedFilesCount;

            TotalExternalPermissionCount = baseData.TotalExternalPermissionCount;
        }
    }
}
