/*
 * Sends a notification email through the Exchange or the Google send service, chosen from the
 * configuration. The asynchronous entry point picks the service and runs the synchronous send on
 * the thread pool. The send turns the notification into a Chilkat Email, writes any attachments to
 * a new temp folder so they can be attached by path, sends the email, and then deletes that
 * folder. Failures are logged rather than thrown.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Chilkat;
using mireza.Migration.Core;
using mireza.Migration.ExchangeWS;
using mireza.Migration.Google;
using NLog;
using PoweredBy.Common.Utils;

namespace PoweredBy.MasterService.EmailNotifications;

public class EmailSender : IEmailSender
{
    private static readonly ILogger Log = LogManager.GetLogger(nameof(EmailSender));
    public Task SendNotificationEmailAsync(Configuration configuration, EmailNotification emailNotification)
    {
        var emailSendService = configuration.IsExchangeWsImport()
            ? (IEmailSendService)new ExchangeEmailSendService()
            : new GoogleEmailSendService();

        return Task.Run(() => SendNotificationEmail(emailSendService, configuration, emailNotification));
    }

    public void SendNotificationEmail(IEmailSendService emailSendService, Configuration configuration, EmailNotification emailNotification)
    {
        // Stays empty unless attachments are being written, so the cleanup in finally knows
        // whether there is a folder to delete.
        var attachmentsFolder = string.Empty;
        try
        {
            // Blank and whitespace-only addresses don't count; a null notification, a null list or
            // a list with no usable address is skipped.
            var recipients = emailNotification?.To?.FindAll(s => !string.IsNullOrWhiteSpace(s));
            if (recipients == null || recipients.Count == 0)
            {
                Log.Info("Notification email send skipped due to empty recipients");
                return;
            }

            var email = ToChilkatEmail(emailNotification);

            if (emailNotification.Attachments != null)
            {
                try
                {
                    Log.Debug("Create attachments");

                    // A new GUID subfolder for each send keeps the attachments of concurrent sends
                    // apart; each attachment's key becomes its file name.
                    attachmentsFolder = Path.Combine(
                        configuration.StorageContext.GetTempFolder(configuration.ApplicationName),
                        Guid.NewGuid().ToString());
                    Directory.CreateDirectory(attachmentsFolder);
                    foreach (var fileContent in emailNotification.Attachments)
                    {
                        var attachmentPath = Path.Combine(attachmentsFolder, fileContent.Key);
                        File.WriteAllBytes(attachmentPath, fileContent.Value);
                        email.AddFileAttachment(attachmentPath);
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, "Exception during creating attachments");
                }
            }

            emailSendService.SendEmail(configuration, email);
        }
        catch (Exception e)
        {
            Log.Error("Exception during notification email send: {MessageException}", e.Message);
        }
        finally
        {
            SafeActionUtil.Execute(() =>
            {
                if (!string.IsNullOrEmpty(attachmentsFolder))
                {
                    Directory.Delete(attachmentsFolder, true);
                }
            });
        }
    }

    private Email ToChilkatEmail(EmailNotification e)
    {
        var email = new Email
        {
            Subject = e.Subject
        };
        
        email.SetHtmlBody(e.Body);
        e.To.ForEach(s => email.AddTo(string.Empty, s));
        e.Cc?.ForEach(s => email.AddCC(string.Empty, s));

        return email;
    }
}
