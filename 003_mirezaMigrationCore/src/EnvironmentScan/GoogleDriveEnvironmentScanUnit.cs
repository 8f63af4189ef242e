/*
 * Scan results for one Google Drive item, added to the base scan unit. It holds counts per access
 * role, parent ids, and flags for shared drives and external ownership. One constructor passes a
 * validation result to the base; the other sets nothing.
 */
using mireza.Migration.Core.EnvironmentScan.Validation;
using System;
using System.Collections.Generic;

namespace mireza.Migration.Core.EnvironmentScan
{
    public class GoogleDriveEnvironmentScanUnit : BaseEnvironmentScanUnit
    {
        public GoogleDriveEnvironmentScanUnit()
        {

        }

        public GoogleDriveEnvironmentScanUnit(ScanItemValidationResult validationResult)
            : base(validationResult)
        {
        }

        public bool OwnedExternally { get; set; }


        public Int32 Commenters { get; set; }
        public Int32 Owners { get; set; }
        public Int32 Writers { get; set; }

        public Int32 Readers { get; set; }

        /// <summary>
        /// No initializer, so this stays null until assigned.
        /// </summary>
        public List<string> ParentIds { get; set; }

        public Int32 Organizers { get; set; }

        public bool IsSharedDrive { get; set; }


    }
}
