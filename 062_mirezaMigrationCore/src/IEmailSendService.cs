namespace mireza.Migration.Core
{
    /// <summary>
    /// Sends a prepared e-mail (a Chilkat message) through the platform of the configuration, e.g.
    /// Gmail or Exchange, as the configured administrator.
    /// </summary>
    public interface IEmailSendService
    {
        void SendEmail(Configuration configuration, Chilkat.Email email);
    }
}
