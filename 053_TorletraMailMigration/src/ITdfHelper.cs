/*
 * Contract for building TDF-wrapped email attachments and files under given policy data, producing
 * an encrypted HTML body for an email, and fetching the search key and an email address's
 * organization keys.
 */
using System.Threading.Tasks;
using Torletra.EncryptedSearch;
using Torletra.MailMigration.Models;
using Torletra.Pipelines;
using TorletraAcm.v2.Data;
using TorletraAcm.TDF;

namespace Torletra.MailMigration
{
    public interface ITdfHelper
    {
	    Task<TDFv2> CreateAttachmentTdf(EmailAttachment attachment, EmailContext context, Config config, PolicyData policyData);
        Task<string> GenerateEncryptedHtmlBody(EmailContext context, ProcessSecureContainersOutlookSendMsg msg, Config config);

        Task<string> GetSearchKey();
		Task<GeneratedFileResult> CreateFileTdf(FileData fileData, string policyOwner, Config config, PolicyData policyData);
        Task<OrginizationKeys> GetOrganizationKeys(string email);
    }
}
