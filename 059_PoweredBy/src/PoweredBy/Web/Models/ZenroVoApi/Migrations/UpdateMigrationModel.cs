/*
 * Input model for changing an existing migration. Only Id is required, and Source and Destination
 * are nullable, so a request can leave them unset.
 */
using PoweredBy.Domain.Platforms;
using System;
using System.ComponentModel.DataAnnotations;

namespace PoweredBy.Web.Models.ZenroVoApi.Migrations
{
    public class UpdateMigrationModel
    {
        [Required]
        public Guid Id { get; set; }

        public SourcePlatform? Source { get; set; }

        public DestinationPlatform? Destination { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// All three settings are typed as object, so this model checks none of their structure.
        /// </summary>
        public object SourceSettings { get; set; }

        public object DestinationSettings { get; set; }

        public object GeneralSettings { get; set; }
    }
}
