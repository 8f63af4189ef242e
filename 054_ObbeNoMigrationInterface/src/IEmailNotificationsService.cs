using System;
using System.ServiceModel;
using ObbeNo.Common.Models;

namespace ObbeNo.MigrationInterface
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
