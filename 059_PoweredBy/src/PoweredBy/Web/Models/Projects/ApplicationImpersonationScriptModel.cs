/*
 * Carries the parameters for an impersonation script request: a configuration id tagged with the
 * ConfigurationId binding role, and an IsImport flag.
 */
using System;

namespace PoweredBy.Web.Models.Projects
{
    public class ApplicationImpersonationScriptModel
    {
        public ApplicationImpersonationScriptModel()
        {
        }

        [ConfigBinding(ColumnRole.ConfigurationId)]
        public Guid ConfigurationId { get; set; }

        public bool IsImport { get; set; }
    }
}
