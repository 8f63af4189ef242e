using System;
using System.ServiceModel;
using PoweredBy.Common.Models;

namespace PoweredBy.MigrationInterface
{
    /// <summary>
    /// Email notifications related service methods
    /// </summary>
    public interface IEmailNotificationsService
    {
        void ProjectScheduleSummarySendEmail(Guid projectId);
        void ReloadEmailTemplate(int id);
        
    }
}
