/*
 * Contract for getting a search key, wrapping an email attachment into a TDFv2, and producing an
 * encrypted HTML body for a message from its context and config.
 */
using System.Threading.Tasks;
using Torletra.MailMigration.Models;
using Torletra.Pipelines;

namespace Torletra.MailMigration
{
    public interface ITdfHelper
    {
        Task<string> GetSearchKey();

        Task<TDFv2> CreateAttachmentTdf(EmailAttachment attachment, EmailContext context, Config config);

        Task<string> GenerateEncryptedHtmlBody(EmailContext context, ProcessSecureContainersOutlookSendMsg msg, Config config);
    }
}
