/*
 * Forwards two requests to the email notifications monitor: sending a project's schedule summary
 * email and reloading an email template by id, logging each once the call completes.
 */
using System;
using System.Threading.Tasks;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Protos;
using NLog;

namespace PoweredBy.MasterService.EmailNotifications;

public class EmailNotificationsService(IEmailNotificationsMonitor emailNotificationsMonitor) : IEmailNotificationsService
{
    private readonly IEmailNotificationsMonitor _emailNotificationsMonitor = emailNotificationsMonitor;
    private static readonly ILogger Log = LogManager.GetLogger(nameof(EmailNotificationsService));

    public async Task ProjectScheduleSummarySendEmail(Guid projectId)
    {
        await _emailNotificationsMonitor.SendScheduleSummaryEmailAsync(projectId, false);
        
        // Reached only if the monitor call completes; if it throws, the exception propagates and
        // nothing is logged.
        Log.Debug("Send schedule summary email for project: {ProjectId}", projectId);
    }
    
    public async Task ReloadEmailTemplate(int id)
    {
        await _emailNotificationsMonitor.ReloadEmailTemplateAsync(id);
        
        Log.Debug("Reload email template: {Id}", id);
    }
}
