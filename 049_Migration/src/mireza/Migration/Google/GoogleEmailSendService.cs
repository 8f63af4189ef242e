/*
 * Sends an Email through the Gmail API as the configured admin account. The message's MIME bytes
 * are URL-safe base64 encoded into Message.Raw, and the send request goes through ExecuteWithRetry
 * using the same configuration.
 */
using Chilkat;
using Google.Apis.Gmail.v1;
using Google.Apis.Gmail.v1.Data;
using mireza.Common;
using mireza.Migration.Core;
using NLog;
using Message = Google.Apis.Gmail.v1.Data.Message;

namespace mireza.Migration.Google
{
    public class GoogleEmailSendService : IEmailSendService
    {
        public GoogleEmailSendService()
        {
        }

        /// <summary>
        /// Sends the email.
        /// </summary>
        /// <param name="configuration">The Configuration.</param>
        /// <param name="email">The email message that needs to be send.</param>
        public void SendEmail(Configuration configuration, Email email)
        {
            // A new factory is built on each call, so nothing is cached between sends.
            GoogleServiceFactory serviceFactory = new GoogleServiceFactory(configuration);

            // The admin name is both the account the service acts for and the sending userId.
            UsersResource.MessagesResource.SendRequest request = serviceFactory.Gmail(configuration.GMailAdminName).Users.Messages.Send(new Message
            {
                Raw = email.GetMimeBinary().UrlSafeBase64Encode(),
            }, configuration.GMailAdminName);

            request.ExecuteWithRetry(configuration);
        }
    }
}
