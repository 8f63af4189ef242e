/*
 * Plain request model that adds a configuration id, user, user type and source flag to
 * BaseServiceRequest, with no logic.
 */
using mireza.Migration.Core;
using MelveVia.Grpc.Common.Models;
using PoweredBy.Common.Requests;
using System;

namespace PoweredBy.MigrationInterface.Models
{
    public class BaseFolderExplorerRequest : BaseServiceRequest
    {
        /// <summary>
        /// If never set, this stays Guid.Empty.
        /// </summary>
        public Guid ConfigurationId { get; set; }
        public string User { get; set; }
        public UserType UserType { get; set; }
        public bool IsSource { get; set; }
    }
}
