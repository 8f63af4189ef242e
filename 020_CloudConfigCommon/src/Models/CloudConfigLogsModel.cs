/*
 * Holds one log entry: project, event kind, description, user and client version, with ToString
 * formatting them as name='value' pairs.
 */
namespace CloudConfig.Common.Models
{
    using System;

    public class CloudConfigLogsModel
    {
        public Guid ProjectId { get; set; }

        public ActionType Action { get; set; }

        public string Description { get; set; }

        public string UserId { get; set; }

        public string ClientVersion { get; set; }

        public override string ToString()
        {
            return string.Format(
                "ProjectId='{0}', Action='{1}', Description='{2}', UserId='{3}', ClientVersion='{4}'",
                 this.ProjectId,
                 this.Action.ToString("G"),
                 this.Description,
                 this.UserId,
                 this.ClientVersion
            );
        }
    }
}
