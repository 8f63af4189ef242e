/*
 * Holds a project id plus MSI name and web API service URL strings.
 */
using System;

namespace PoweredBy.Web.Models.Admin
{
    public class BaseCloudConfigMsiParameters
    {
        public Guid ProjectId { get; set; }
        public string MsiName { get; set; }
        public string WebApiServiceUrl { get; set; }
    }
}
