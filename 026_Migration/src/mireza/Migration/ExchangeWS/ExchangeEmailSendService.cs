using Chilkat;
using mireza.Migration.Core;
using Independentsoft.Exchange;

namespace mireza.Migration.ExchangeWS
{
    /// <summary>
    /// Exchange-specific implementation of email sending service
    /// </summary>
    public class ExchangeEmailSendService : IEmailSendService
    {
        #region Construction
        /// <summary>
        /// Initializes a new instance of the ExchangeEmailSendService
        /// </summary>
        public ExchangeEmailSendService()
        {
        }
        #endregion Construction


        /// <summary>
        /// Sends an email using the Exchange service
        /// </summary>
        /// <param name="configuration">Configuration for the migration</param>
        /// <param name="email">Email to send</param>
        public void SendEmail(Configuration configuration, Email email)
        {
            // Both credential pairs are the administrator's, so the mail is sent from the
            // administrator's mailbox, not a migrated user's.
            var principal = new ExchangeWsUserImporter(configuration, "none", configuration.ExchangeWsAdminName, configuration.ExchangeWsAdminPassword, configuration.ExchangeWsAdminName, configuration.ExchangeWsAdminPassword, null, null);
            // The email is passed as raw MIME, so headers, recipients and body come from the Email
            // object as built.
            Independentsoft.Exchange.Message exemail = new Independentsoft.Exchange.Message(
                                            new MimeContent(email.GetMimeBinary()));
            // A new importer and service are created for every send; failures propagate to the
            // caller uncaught.
            principal.GetExchangeService().Service.Send(exemail);
        }
    }
}
