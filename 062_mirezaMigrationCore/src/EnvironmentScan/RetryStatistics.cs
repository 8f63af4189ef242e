/*
 * Reads stored scan errors from the database to find users whose scans failed at user level. The
 * constructor builds data access objects from the configuration for file scan errors and for email
 * scan errors. Each query keeps errors whose UserLevelError is true and returns distinct user ids,
 * and the total adds the two list sizes.
 */
using mireza.Common;
using mireza.Common.Database;
using mireza.Migration.Core.EnvironmentScan.Statistics.File;
using mireza.Migration.Core.EnvironmentScan.Statistics.Mail;
using mireza.Migration.Core.Interfaces;
using MelveVia.Grpc.Common.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;

namespace mireza.Migration.Core.EnvironmentScan
{
    public class RetryStatistics
    {
        private readonly string applicationName;
        private readonly IDbAccess fileErrorsDb;
        private readonly IDbAccess emailErrorsDb;
        private readonly Logger logger = LogManager.GetLogger(nameof(RetryStatistics));

        public RetryStatistics(Configuration configuration, IDbAccessCreator dbAccessCreator)
        {
            // Both arguments are required. The creator is checked first, so when both are null the
            // exception names dbAccessCreator.
            if (dbAccessCreator == null)
            {
                throw new ArgumentNullException(nameof(dbAccessCreator));
            }

            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            applicationName = configuration.ApplicationName;
            fileErrorsDb = dbAccessCreator.Create(configuration, typeof(ScanErrorEntity), applicationName, true);
            fileErrorsDb = dbAccessCreator.Create(configuration, typeof(ScanErrorEntity), applicationName, true);
            emailErrorsDb = dbAccessCreator.Create(configuration, typeof(EmailScanErrorEntity), applicationName, true);
            fileErrorsDb = dbAccessCreator.Create(configuration, typeof(ScanErrorEntity), applicationName, true);
        }

        public List<string> GetFailedEmailUsers()
        {
            List<DbConstraint> constraints = new List<DbConstraint>
            {
                new DbConstraint
                {
                    Name = nameof(EmailScanErrorEntity.UserLevelError),
                    Value = true
                }
            };

            // Distinct keeps each user id once even when a user has several stored errors, and the
            // result is empty when no user-level errors exist.
            return emailErrorsDb.GetObjects<EmailScanErrorEntity>(constraints, paging: null).Select(error => error.UserId).Distinct().ToList();
        }

        public List<string> GetFailedFileUsers()
        {
            List<DbConstraint> constraints = new List<DbConstraint>
            {
                new DbConstraint
                {
                    Name = nameof(EmailScanErrorEntity.UserLevelError),
                    Value = true
                }
            };

            // Applies the same user-level filter and distinct projection to the file error store.
            return fileErrorsDb.GetObjects<ScanErrorEntity>(constraints, paging: null).Select(error => error.UserId).Distinct().ToList();
        }

        public Int32 GetTotalNumberOfFailedUsers()
        {
            Int32? fileUsers = GetFailedFileUsers()?.Count;
            Int32? emailUsers = GetFailedEmailUsers()?.Count;
            // Users are counted once per list, so a user who failed in both file and email scans
            // counts twice. Example: file users a and b plus email user b give 3.
            Int32? total = fileUsers + emailUsers;
            
            // If either count were null, the sum would be null and 0 would be returned.
            return total.GetValueOrDefault();
        }
    }
}
