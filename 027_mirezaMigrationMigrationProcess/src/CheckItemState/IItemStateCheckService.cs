namespace mireza.Migration.MigrationProcess.CheckItemState
{
    using System.Collections.Generic;
    using mireza.Migration.Core;
    using mireza.Migration.Google;

    /// <summary>
    ///     An interface for an item state check service.
    /// </summary>
    public interface IItemStateCheckService
    {
        /// <summary>
        /// The exporter, importer and resource creator may each be missing for a given migration.
        /// </summary>
        bool HasExporter { get; }
        bool HasImporter { get; }
        bool HasResourceCreator { get; }

        /// <summary>
        ///     Checks the common user check states.
        /// </summary>
        /// <param name="statistics">
        ///     The item statistics.
        /// </param>
        /// <param name="userEmail">
        ///     The user email.
        /// </param>
        /// <param name="userState">
        ///     State of the user.
        /// </param>
        void CheckCommonUserCheckStates(IItemStatistics statistics, string userEmail, UserCheckState userState);

        /// <summary>
        ///     Checks the services for the user.  If it is legacy or service migration service provider.
        /// </summary>
        /// <param name="user">
        ///     The user.
        /// </param>
        /// <param name="serviceErrors">
        ///     The service errors for lotus notes.
        /// </param>
        /// <param name="serviceExceptions">
        ///     The service exceptions
        /// </param>
        /// <returns>
        ///     True if not ok, or false if ok.
        /// </returns>
        bool CheckServices(UserConfiguration user, out List<string> serviceErrors, out List<string> serviceExceptions);

        /// <summary>
        /// Creates a resource account with the given names and password.
        /// </summary>
        void CreateResource(string importName, string givenName, string familyName, string password);

        /// <summary>
        ///     Creates the user.
        /// </summary>
        /// <param name="userEmail">
        ///     The user email.
        /// </param>
        /// <param name="givenName">
        ///     The given name.
        /// </param>
        /// <param name="familyName">
        ///     The family name.
        /// </param>
        /// <param name="password">
        ///     The password.
        /// </param>
        void CreateUser(string userEmail, string givenName, string familyName, string password);

        /// <summary>
        /// Makes sure IMAP access exists for the export account.
        /// </summary>
        void EnsureIMAP(string exportName);

        /// <summary>
        /// Returns true if the resource account is already present.
        /// </summary>
        bool ResourceExists(string importName);

        /// <summary>
        ///     Checks if the user exists in google.
        /// </summary>
        /// <param name="userEmail">
        ///     The user email.
        /// </param>
        /// <returns>
        ///     The <see cref="UserCheckState" />.
        /// </returns>
        UserCheckState UserExists(string userEmail);
    }
}
