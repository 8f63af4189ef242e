namespace PoweredBy.Web.Models.Connections
{
    using System;

    /// <summary>
    /// Delegated OAuth2 state container for the Microsoft Office provider.
    /// </summary>
    [Serializable]
    public class OfficeDelegatedOAuth2StateModel
    {
        /// <summary>
        /// Marked Serializable and given a parameterless constructor so it can be round-tripped as
        /// OAuth2 state.
        /// </summary>
        public OfficeDelegatedOAuth2StateModel()
        {
        }

        /// <summary>
        /// Azure Application registration state.
        /// </summary>
        public string VerificationToken
        {
            // Compared when the OAuth2 response returns, to match it to the request that started
            // it.
            get; set;
        }

        /// <summary>
        /// Powered by registered connection id.
        /// </summary>
        public int ConnectionId
        {
            get; set;
        }
    }
}
