/*
 * Declares two asynchronous operations: sending a project schedule summary email by project id,
 * and reloading an email template by its integer id.
 */
using System;
using System.ServiceModel;
using PoweredBy.Common.Models;

namespace MelveVia.Grpc.Common.Interfaces
{
    /// <summary>
    /// Email notifications related service methods
    /// </summary>
    public interface IEmailNotificationsService
    {
        System.Threading.Tasks.Task ProjectScheduleSummarySendEmail(Guid projectId);
        System.Threading.Tasks.Task ReloadEmailTemplate(int id);
        
    }
}
