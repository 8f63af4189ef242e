using mireza.Migration.Core;
using ObbeNo.Common.Requests;
using System;

namespace ObbeNo.MigrationInterface.Models
{
    public class BasmeltaLiaExplorerRequest : BaseServiceRequest
    {
        public Guid ConfigurationId { get; set; }
        public string User { get; set; }
        public UserType UserType { get; set; }
        public bool IsSource { get; set; }
    }
}
