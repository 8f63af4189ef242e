/*
 * Declares the factory delegates a connection test draws on: one set chooses a tester by platform
 * or cloud type, and the rest create the platform-specific factories, helpers and mappings those
 * testers work with. Every member is a nullable getter returning a Func, so an implementation may
 * leave any of them null. Each call to a delegate can produce its value at that moment rather than
 * at construction.
 */
using PoweredBy.TestConnectionService.TestConnection.Connectors;
using MelveVia.Grpc.Common.Models.Enums;
using System;
using System.Collections.Generic;

namespace PoweredBy.TestConnectionService
{
    /// <summary>
    /// Testing connection class dependencies
    /// </summary>
    public interface ITestConnectionDependencies
    {
        /// <summary>
        /// Picks a source tester from the MigrationPlatform alone.
        /// </summary>
        public Func<MigrationPlatform, ITestConnection>? GetSourceTestingConnection { get; }
        /// <summary>
        /// The extra nullable bool lets a caller pass true, false or no value when asking for a
        /// destination tester.
        /// </summary>
        public Func<MigrationPlatform, bool?, ITestConnection>? GetDestinationTestingConnection { get; }
        /// <summary>
        /// Keyed by ModernCloudType rather than MigrationPlatform; the destination variant below
        /// has the same shape.
        /// </summary>
        public Func<ModernCloudType, ITestConnection>? GetModernCloudSourceTestingConnection { get; }
        public Func<ModernCloudType, ITestConnection>? GetModernCloudDestinationTestingConnection { get; }
        /// <summary>
        /// A Func rather than a string, so the connection string is resolved each time it is
        /// invoked.
        /// </summary>
        public Func<string>? CustomerConnectionString { get; }
        #region SharePoint
        /// <summary>
        /// These four delegates share the BaseFactory return type, so only their names tell them
        /// apart and the wiring must match each name.
        /// </summary>
        public Func<mireza.Interfaces.Factory.BaseFactory>? CreateSharePointBaseFactory { get; }
        public Func<mireza.Interfaces.Factory.BaseFactory>? CreateSharePointSourceBaseFactory { get; }
        public Func<mireza.Interfaces.Factory.BaseFactory>? CreateModernSourceBaseFactory { get; }
        public Func<mireza.Interfaces.Factory.BaseFactory>? CreateModernDestinationBaseFactory { get; }
        public Func<MelveVia.Grpc.Common.Models.EntityModel.UserMapping>? CreateUserMapping { get; }
        public Func<mireza.Interfaces.IRESTHelper>? CreateRESTHelper { get; }
        #endregion
        #region Microsoft
        public Func<mireza.Migration.Microsoft.Migrator.Microsoft365ExporterMigrator>? CreateMicrosoft365ExporterMigrator { get; }
        public Func<mireza.Migration.Microsoft.Migrator.Microsoft365ImporterMigrator>? CreateMicrosoft365ImporterMigrator { get; }
        #endregion
        #region AmazonWorkMail
        /// <summary>
        /// Returns the general BaseFactory type, unlike most platform entries below, which return a
        /// dedicated factory class.
        /// </summary>
        public Func<mireza.Interfaces.Factory.BaseFactory>? CreateAmazonWorkmailFactory { get; }
        #endregion
        #region Zimbra
        public Func<mireza.Migration.Zimbra.ZimbraFactory>? CreateZimbraFactory { get; }
        #endregion
        #region pst
        /// <summary>
        /// Unlike the parameterless factories, this one takes a string and two string lists on each
        /// call.
        /// </summary>
        public Func<string, List<string>, List<string>, mireza.Migration.PSTCommon.PSTFactory>? CreatePSTFactory { get; }
        #endregion
        #region Exchange
        public Func<mireza.Migration.ExchangeWS.ExchangeWSFactory>? CreateExchangeWSFactory { get; }
        #endregion
        #region IMAP
        public Func<mireza.Migration.Imap.ImapFactory>? CreateImapFactory { get; }
        #endregion
        #region Google Mail
        public Func<mireza.Migration.Google.GoogleGSuiteFactory>? CreateGoogleGSuiteFactory { get; }
        #endregion
        #region Dropbox
        public Func<mireza.Migration.Dropbox.DropboxFactory>? CreateDropboxFactory { get; }
        #endregion
        #region Box
        public Func<mireza.Migration.Box.BoxFactory>? CreateBoxFactory { get; }
        #endregion
        #region OneDrive
        public Func<mireza.Migration.Microsoft.Factory.OneDriveFactory>? CreateOneDriveFactory { get; }
        #endregion
        #region Azure
        public Func<mireza.Migration.Azure.AzureFactory>? CreateAzureFactory { get; }
        #endregion
        #region Aws
        public Func<mireza.Migration.Amazon.AmazonDriveBaseFactory>? CreateAmazonDriveBaseFactory { get; }
        #endregion
        #region SharePoint
        public Func<mireza.Migration.SharePoint.Common.Factory.SharePointOnPremisesADFactory>? CreateSharePointOnPremisesADFactory { get; }
        public Func<mireza.Migration.SharePoint.Common.Factory.SharePointOnPremisesFormsFactory>? CreateSharePointOnPremisesFormsFactory { get; }
        /// <summary>
        /// Takes a forms factory, so a value from CreateSharePointOnPremisesFormsFactory can be
        /// passed in to get a RestApi.
        /// </summary>
        public Func<mireza.Migration.SharePoint.Common.Factory.SharePointOnPremisesFormsFactory, mireza.Migration.SharePoint.Rest.RestApi>? CreateRestApi { get; }
        #endregion
    }
}
