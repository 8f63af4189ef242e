namespace mireza.Migration.Google
{
    using mireza.Migration.Core;

    /// <summary>
    /// Provides methods that help construct error messages based off of scopes.
    /// </summary>
    public class GoogleScopeHelper
    {
        /// <summary>
        /// Provides an Error Message for The Scopes
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="isExport"></param>
        /// <param name="scope"></param>
        /// <returns></returns>
        public static string GetScopeErrorMessage(Configuration configuration, bool? isExport, ScopeMessageType scope = ScopeMessageType.Unknown)
        {
            // This stays empty unless the scope is Mail and the direction is known. In that case
            // only the separator line is returned, for example "_____________\r\n" for Unknown.
            string message = string.Empty;

            if (scope == ScopeMessageType.Mail && isExport.HasValue)
            {
                message = "Make sure the following Gmail scopes are added\r\n" + ServiceBase.GetMailScopes(configuration, isExport.Value);
            }

            return "_____________\r\n" + message;
        }
    }
}
