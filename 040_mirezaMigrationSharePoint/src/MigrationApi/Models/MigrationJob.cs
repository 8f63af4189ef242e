/*
 * Pairs a job's Guid with the container details provisioned for it, in a mutable object whose
 * properties store and return whatever is assigned, with no checks.
 */
using mireza.Migration.SharePoint.MigrationApi.Interfaces;
using System;
using System.Web;

namespace mireza.Migration.SharePoint.MigrationApi.Models
{
    public class MigrationJob
    {
        private Guid jobId;
        private IProvisionedMigrationContainersInfo provisionedMigrationContainersInfo;

        /// <summary>
        /// A new job starts with Guid.Empty as its id and a null containers reference until they
        /// are set.
        /// </summary>
        public MigrationJob()
        {

        }

        public Guid JobId
        {
            get
            {
                return this.jobId;
            }

            set
            {
                this.jobId = value;
            }
        }
        public IProvisionedMigrationContainersInfo ProvisionedMigrationContainersInfo
        {
            get
            {
                return this.provisionedMigrationContainersInfo;
            }

            set
            {
                this.provisionedMigrationContainersInfo = value;
            }
        }
    }
}
