/*
 * Adds project and configuration ids to the base data table parameters.
 */
using System;

namespace PoweredBy.Web.Models.Common
{
    public class CloudConfigAdministrationDataTableParameters : BaseDataTableParameters
    {
        public Guid ProjectId { get; set; }
        public Guid ConfigurationId { get; set; }
    }
}
