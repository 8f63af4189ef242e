/*
 * Holds a project identifier and an email template id. ProjectId carries a ConfigBinding attribute
 * with the ProjectId column role.
 */
using System;

namespace PoweredBy.Web.Models.EmailNotifications {
    public class EmailTemplatesChangeEnableModel {
        public EmailTemplatesChangeEnableModel() {
        }

        [ConfigBinding(ColumnRole.ProjectId)]
        public Guid ProjectId { get; set; }

        public int EmailTemplateId { get; set; }
    }
}
