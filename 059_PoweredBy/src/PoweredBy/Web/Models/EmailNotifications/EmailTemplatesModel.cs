/*
 * Models for email notification templates. BaseEmailTemplateModel carries the summary fields, and
 * EmailTemplateModel extends it with address, subject, time zone, body, data and parameters.
 * EmailTemplatesModel combines a list of summaries with one full current template, the available
 * projects and the current one, and the project's configuration entries.
 */
using PoweredBy.Common.Models;
using PoweredBy.Domain.Models.EmailNotifications;
using PoweredBy.Web.Models.Projects;
using System;
using System.Collections.Generic;

namespace PoweredBy.Web.Models.EmailNotifications {
    public class BaseEmailTemplateModel {
        public BaseEmailTemplateModel() {
        }

        public int Id { get; set; }
        public EmailNotificationType Type { get; set; }
        public string Name { get; set; }
        public bool Enable { get; set; }
    }
    public class EmailTemplateModel : BaseEmailTemplateModel {
        public EmailTemplateModel() {
        }

        public string Address { get; set; }
        public string Subject { get; set; }
        public int? LocalTimeZone { get; set; }
        public string Body { get; set; }
        /// <summary>
        /// Typed as object, so any shape fits and consumers must cast it to use it.
        /// </summary>
        public object Data { get; set; }
        public IReadOnlyCollection<EmailNotificationParameter> Parameters { get; set; }
    }
    public class EmailTemplatesModel {
        public EmailTemplatesModel() {

        }
        public List<ProjectModel> Projects { get; set; }
        public ProjectModel CurrentProject { get; set; }
        /// <summary>
        /// The list holds only the base summaries; full template content is carried separately by
        /// CurrentEmailNotification.
        /// </summary>
        public List<BaseEmailTemplateModel> EmailNotifications { get; set; }
        public EmailTemplateModel CurrentEmailNotification { get; set; }
        public List<ConfigurationModel> ProjectConfigurations { get; set; }

    }

}
