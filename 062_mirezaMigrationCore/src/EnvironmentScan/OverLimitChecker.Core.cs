/*
 * Static checks of whether a scanned user's combined file and folder count is over the limit for
 * the chosen destination.
 */
using System;
using MelveVia.Grpc.Common.Models;
using mireza.Common;

namespace mireza.Migration.Core.EnvironmentScan
{
    public static class OverLimitChecker
    {
        public const Int32 OFFICE_365_OVER_LIMIT = 5000;
        public const Int32 SHARED_DRIVE_OVER_LIMIT = 400000;

        public static Boolean CheckOffice365Limit(MigrationPlatformImport destination, ScanProcessUserContextBase itemContext)
        {
            ThrowIf.Argument.IsNull(itemContext,nameof(itemContext));

            // The test is strictly greater than: 4000 files plus 1001 folders is 5001 and over,
            // while exactly 5000 is not. Any other destination returns false here.
            return destination == MigrationPlatformImport.Office365 &&
                   (itemContext.UserFilesCount + itemContext.UserFoldersCount) > OFFICE_365_OVER_LIMIT;
        }

        public static Boolean CheckSharedDriveLimit(MigrationPlatformImport destination, ScanProcessUserContextBase itemContext)
        {
            ThrowIf.Argument.IsNull(itemContext, nameof(itemContext));

            if (PlatformHelper.IsGoogleImport(destination))
            {
                // Compares against the enum member's name as text, so ImportType must match that
                // spelling exactly.
                if (itemContext.ImportType == UserType.TeamDrive.ToString())
                {
                    return (itemContext.UserFilesCount + itemContext.UserFoldersCount) > SHARED_DRIVE_OVER_LIMIT;
                }
            }

            return false;
        }

        public static Boolean CheckLimits(MigrationPlatformImport destination, ScanProcessUserContextBase itemContext)
        {
            ThrowIf.Argument.IsNull(itemContext, nameof(itemContext));
            // Short-circuits, so the shared drive check runs only when the Office 365 check
            // returns false.
            return CheckOffice365Limit(destination, itemContext) || CheckSharedDriveLimit(destination, itemContext);
        }
    }
}
