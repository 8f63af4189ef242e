/*
 * Filter options for notification lists: the projects, the configurations, and the earliest date
 * available.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Services.Configuration;
using MelveVia.Grpc.Services.Notification;
using PoweredBy.Domain.Models.Notification;
using PoweredBy.Localization;
using PoweredBy.Web.Models.Projects;
using PoweredBy.Web.Utils;
using System;
using System.Collections.Generic;

namespace PoweredBy.Web.Models.Notifications
{
    public class FilterData
    {
        public List<ProjectModel> Projects { get; set; }
        public List<ConfigInfo> Configurations { get; set; }
        public DateTime MinDate { get; set; }

        /// <summary>
        /// Each configuration carries its owning ProjectId, so a configuration list can be narrowed
        /// to the chosen project.
        /// </summary>
        public class ConfigInfo
        {
            public Guid Id { get; set; }
            public Guid ProjectId { get; set; }
            public string Name { get; set; }
        }
    }
}
