/*
 * Holds one user's migration settings within a project: whether to migrate, whether the feature
 * and forced migration are enabled, and an update URL.
 */
namespace CloudConfig.Common.Models
{
    using System;

    public class CloudConfigAdministartionItemModel
    {
        public Guid ProjectId
        {
            get;
            set;
        }

        public string UserId
        {
            get;
            set;
        }

        public bool Migrate
        {
            get;
            set;
        }

        public bool EnabledCloudConfig
        {
            get;
            set;
        }

        public bool EnabledForceMigration
        {
            get;
            set;
        }

        public string Office365UpdateForOffice2010Url
        {
            get;
            set;
        }

        /// <summary>
        /// Writes all six properties as name='value' pairs; a null string appears as empty quotes,
        /// and the Guid uses its default hyphenated format.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                "ProjectId='{0}', UserId='{1}', Migrate='{2}', EnabledCloudConfig='{3}',  EnabledForceMigration='{4}', Office365UpdateForOffice2010Url='{5}'  ",
                this.ProjectId,
                this.UserId,
                this.Migrate,
                this.EnabledCloudConfig,
                this.EnabledForceMigration,
                this.Office365UpdateForOffice2010Url
            );
        }
    }
}
