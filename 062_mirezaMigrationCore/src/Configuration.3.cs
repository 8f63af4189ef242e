// *******************************************
// SERVER XML Configuration FILE
// *******************************************
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using mireza.Common;
using mireza.Common.MigrationReadiness;
namespace mireza.Migration.Core
{
    public partial class Configuration
    {
        /// <summary>
        /// Locate the UserConfiguration based on the Source Platform ObjectRef (and optionally the email name part).
        /// Will return the UserConfiguration or Null, if not found.
        /// </summary>
        /// <param name="userObjectRef">Object Reference for the user (Unique Id, not necessary a GUID)</param>
        /// <param name="useEmailNamePart">If no match is located by the user Id, then attempts to locate once again by the e-mail name part</param>
        /// <remarks>
        /// This method uses some optimizations, like caching by calling it several times is much more optimized than:
        /// Configuration.UserConfigurations.Find(c => c.ObjectRef == person.ObjectRefs);
        /// </remarks>
        public UserConfiguration LocateUserFromObjectRef( string userObjectRef, bool useEmailNamePart = false) {
            // A null reference never matches, and the table is not built in that case. An empty
            // string still builds the table and can only miss, because empty entries are never
            // stored as keys.
            if( userObjectRef == null ) return null;
                
            // The lookup table is built only on the first call from the list as it is at that
            // moment. Users added later, or a list replaced through the UserConfigurations setter,
            // are not seen until this field is reset to null.
            if( bzr == null ) {
                bzr = new Dictionary<string, UserConfiguration>(this.UserConfigurations.Count);
                foreach( var user in UserConfigurations ) {
                    if( !string.IsNullOrEmpty(user.ObjectRef) ) {
                        // A single user may carry several references separated by ';', and each
                        // becomes its own key. Empty pieces such as a trailing ';' are dropped, so
                        // "a;b;" gives the two keys "a" and "b".
                        var objectRefs = user.ObjectRef.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach( var objectRef in objectRefs ) {
                            // Keys are lower-cased with the invariant culture so that matching is
                            // case-insensitive. When two users share a reference, the first user
                            // in list order keeps the key and later duplicates are ignored.
                            if( !bzr.ContainsKey(objectRef.ToLowerInvariant()) ) bzr.Add(objectRef.ToLowerInvariant(), user );
                        }
                    }
                }
            }

            // Match using full users object reference (unique id)
            userObjectRef = userObjectRef.ToLowerInvariant();
            // The incoming reference is lower-cased above so it compares the same way as the
            // stored keys.
            if( bzr.ContainsKey(userObjectRef) ) return bzr[userObjectRef];

            // Match using name part of the e-mail address
            if( useEmailNamePart ) {
                var emailName = Common.StringUtil.GetEmailNamePart(userObjectRef);
                if( bzr.ContainsKey(emailName) ) return bzr[emailName];
            }

            // User not found
            return null;
        }

        /// <summary>
        /// Locate the User from the supplied Export Name, either directly using the full export name, if that fails and
        /// the export name is an e-mail address on the export domain, then use the e-mail name (i.e. without the domain)
        /// to match against the export name.
        /// </summary>
        /// <remarks>
        /// If a user is not located, then Null is returned.
        /// </remarks>
        public UserConfiguration LocateUserFromExportName( string userExportName) {
            // The full export name is tried first, so an exact entry always wins over the
            // name-part fallback.
            var userConfig = InternalLocateUserFromExportName(userExportName);
            if( userConfig == null ) {
                bool isEmailAddress;
                var domainPart = Common.StringUtil.GetEmailDomainPart(userExportName, out isEmailAddress);
                if( isEmailAddress && this.ExportDomain.Equals(domainPart, StringComparison.OrdinalIgnoreCase) ) {
                    userConfig = InternalLocateUserFromExportName(Common.StringUtil.GetEmailNamePart(userExportName));
                }
            }
            return userConfig;
        }

        /// <summary>
        /// This has the same caching rules as the object reference table. It is built once on first
        /// use, keys are the lower-cased ExportName, and the first user wins on a duplicate name.
        /// </summary>
        private UserConfiguration InternalLocateUserFromExportName( string userExportName) {
            // Null never matches. When the fallback is taken, this also guards the result of the
            // name-part extraction.
            if( userExportName == null ) return null;

            if( bzs == null ) {
                bzs = new Dictionary<string, UserConfiguration>(this.UserConfigurations.Count);
                foreach( var user in UserConfigurations ) {
                    // Users with a null or empty ExportName are left out of the table, so they
                    // cannot be found by export name.
                    if( !string.IsNullOrEmpty(user.ExportName) &&  !bzs.ContainsKey(user.ExportName.ToLowerInvariant()) ) {
                        bzs.Add(user.ExportName.ToLowerInvariant(), user);
                    }
                }
            }

            // The input is lower-cased to match the lower-cased keys, which makes the lookup
            // case-insensitive.
            userExportName = userExportName.ToLowerInvariant();
            if( bzs.ContainsKey(userExportName) ) return bzs[userExportName];
            return null;
        }
        public bool UsesNonLocalDb
        {
            // This is read-only. It mirrors UseHybridDb, so changing that setting changes this
            // value.
            get{ return this.UseHybridDb; }
        }

        /// <summary>
        /// The configurations for users to be migrated
        /// </summary>
        public List<UserConfiguration> UserConfigurations
        {
            // The lookup tables above are built from this list. Assigning a new list does not
            // rebuild them.
            get { return _userConfigurations; }
            set { _userConfigurations = value; }
        }

        /// <summary>
        /// If this property is not null, it contains the UserConfigurations for the users, that should not be migrated (i.e. runs is readonly mode)
        /// This property is only enabled if you copy the file to ZenroVoNonMigrating.exe.config and executes the migration using that.
        /// </summary>
        public List<UserConfiguration> NoneMigratingUserConfigurations
        {
            // The lookup methods above never search this list. They use UserConfigurations only.
            get { return bzu; }
            set { bzu = value; }
        }

        /// <summary>
        /// Contains the first part of the URL used to access the Gmail Settings
        /// </summary>	
        [GMailSetting]
        [ReportingLayout("Migration Base URL 1.0", "Destination Platform Server Settings", 76.1f)]
        public string GmailBaseMailUrl
        {
            get { return bzv; }
            set { bzv = value; }
        }

        /// <summary>
        /// Contains the second part of the URL used to access the Gmail Settings
        /// </summary>	
        [GMailSetting]
        [ReportingLayout("Migration Base URL 2.0", "Destination Platform Server Settings", 76.2f)]
        public string GmailBaseMailUrl2
        {
            get { return bzw; }
            set { bzw = value; }
        }

        /// <summary>
        /// Contains the configuration for the Administrator account used when importing to the destination Google account
        /// </summary>	
        [GMailSetting(Sanitize = true)]
        [ReportingLayout("Admin Email", "Destination Platform Server Settings", 76f)]
        public string GMailAdminName
        {
            // The step-through attributes make the debugger skip these accessors. This does not
            // change their behaviour at run time.
            [DebuggerStepThrough] get { return _gmailAdminUser; }
            [DebuggerStepThrough] set { _gmailAdminUser = value; }
        }

        /// <summary>
        /// Contains the configuration for the Test User account used when importing to the destination Google account
        /// </summary>	
        [GMailSetting(Sanitize = true)]
        [ReportingLayout("Test User Email", "Destination Platform Server Settings", 76.3f)]
        public string GMailTestName
        {
            [DebuggerStepThrough] get { return bzy; }
            [DebuggerStepThrough] set { bzy = value; }
        }

        /// <summary>
        /// Contains the configuration for the domain of the destination Google account where the users will be imported
        /// </summary>	
        [GMailSetting]
        [ReportingLayout("Domain Name", "Destination Platform Server Settings", 75f)]
        public string GMailDomain
        {
            [DebuggerStepThrough] get { return _gmailDomain; }
            [DebuggerStepThrough] set { _gmailDomain = value; }
        }

        /// <summary>
        /// The full path to the private key file that is used to revoke a client before impersonation for impersonation. <seealso cref="GMailAdminName"/>
        /// The private key file is a type of p12 file that is located in the google console.
        /// </summary>
        [GMailSetting]
        [ReportingLayout("Import Google Certificate Path", "Destination Platform Server Settings", 76.4f)]
        [PersistedFile]
        public string ImportGoogleCertificatePath
        {
            // This is marked as a persisted file. It shares the reporting order value 76.4 with
            // ImportGoogleJsonPath.
            get { return caa; }
            set { caa = value; }
        }

        /// <summary>
        /// The full path to the json file that is used to revoke a client before impersonation for impersonation. <seealso cref="GMailAdminName"/>
        /// The json key file is a type of file that is located in the google console.
        /// </summary>
        [GMailSetting]
        [ReportingLayout("Import Google JSON Path", "Destination Platform Server Settings", 76.4f)]
        [PersistedFile]
        public string ImportGoogleJsonPath
        {
            get { return cab; }
            set { cab = value; }
        }

        /// <summary>
        /// The Service Account E-Mail address that is used to revoke a client before impersonation for impersonation. <seealso cref="GMailAdminName"/>
        /// The Service Account E-Mail can be found in the Google Console in "Service Account" info.
        /// </summary>
        [GMailSetting(Sanitize = true)]
        [ReportingLayout("Google Service Account Email Address", "Destination Platform Server Settings", 76.5f)]
        public string ImportGoogleServiceAccountEmail
        {
            get { return _gmailServiceAccount; }
            set { _gmailServiceAccount = value; }
        }

        /// <summary>
        /// Whether or not to authenticate the Google Connection using OAuth 2 ServiceAccounts or derived credentials 
        /// </summary>
        [GMailSetting]
        [ReportingLayout("Google key authentication method", "Source Platform Server Settings", 100.1f)]
        public GoogleAuthenticationMethod GoogleImportAuthenticationMethod
        {
            get { return cad; }
            set { cad = value; }
        }

        /// <summary>
        /// Contains a timeout, in milliseconds are used when when calling the Google Import APIs
        /// -1 = default Google Import client timeout, which is currently 100 seconds
        /// max value = 2147483647
        /// </summary>
        [MigrationReadinessAttribute("Settings_GMailTimeout", "Settings_Prefix_Timeout")]
        [GMailSetting]
        [ReportingLayout("Timeout", "Destination Platform Server Settings", 77f)]
        public int GMailTimeout
        {
            [DebuggerStepThrough] get { return _googleTimeout; }
            // Any value below -1 is stored as Int32.MaxValue instead of being rejected, so -5
            // becomes 2147483647 (no effective timeout), while -1 and all non-negative values are
            // kept as given. The upper check can never be true for an int.
            [DebuggerStepThrough] set { _googleTimeout = value > Int32.MaxValue || value < -1 ? Int32.MaxValue : value; }
        }

        /// <summary>
        /// The maximum batch count used when calling the GMail Import APIs
        /// </summary>
        [MigrationReadinessAttribute("Settings_GMailMaxBatchCount", "Settings_Prefix_Timeout")]
        [GMailSetting]
        [ReportingLayout("Maximum Batch Count", "Destination Platform Server Settings", 79f)]
        public int GMailMaxBatchCount
        {
            [DebuggerStepThrough] get { return cae; }
            [DebuggerStepThrough] set { cae = value; }
        }

        /// <summary>
        /// The number of times that calls the GMail Import APIs should be reattempted, when the call fails.
        /// </summary>
        [MigrationReadinessAttribute("Settings_GMailRetryCount", "Settings_Prefix_Timeout")]
        [GMailSetting]
        [ReportingLayout("Retry Count", "Destination Platform Server Settings", 80f)]
        public int GMailRetryCount
        {
            [DebuggerStepThrough] get { return caf; }
            [DebuggerStepThrough] set { caf = value; }
        }

        /// <summary>
        /// The number of times that the Gmail Import will retry on 409 errors during batching.
        /// </summary>
        [GMailSetting] [ReportingLayout("Lock Retry Count", "Destination Platform Server Settings", 80.5f)]
        public int GMailLockRetryCount
        {
            [DebuggerStepThrough] get { return cag; }
            [DebuggerStepThrough] set { cag = value; }
        }

        /// <summary>
        /// When true, GZip is used to compress SMTP and metadata transfers
        /// </summary>
        [GMailSetting]
        [ReportingLayout("Gzip Transfers", "Destination Platform Server Settings", 81f)]
        public bool GMailUseGzip
        {
            [DebuggerStepThrough] get { return cah; }
            [DebuggerStepThrough] set { cah = value; }
        }


        /// <summary>
        /// Whether or not to authenticate the Google Connection using OAuth 2 ServiceAccounts 
        /// </summary>
        [GMailSetting]
        [ReportingLayout("Google key authentication method", "Source Platform Server Settings", 100.1f)]
        public GoogleAuthenticationMethod GoogleExportAuthenticationMethod
        {
            // This uses the same reporting label and order value as
            // GoogleImportAuthenticationMethod, so both appear under "Source Platform Server
            // Settings" at 100.1.
            get { return cai; }
            set { cai = value; }
        }

        /// <summary>
        /// The full path to the PrivateKey file that is used to authenticate the Service Account. <seealso cref="GMailAdminName"/>
        /// The Json key file is a type of json file that is located in the google console.
        /// </summary>
        [GMailSetting]
        [ReportingLayout("Private Key Path", "Source Platform Server Settings", 100.1f)]
        [PersistedFile]
        public string ExportGoogleCertificatePath
        {
            // This shares order value 100.1 with the JSON key path and both authentication method
            // settings, so their relative order in the report is not fixed by this value.
            get { return _googleExportCertificatePath; }
            set { _googleExportCertificatePath = value; }
        }

        /// <summary>
        /// The full path to the Json file that is used to authenticate the Service Account. <seealso cref="GMailAdminName"/>
        /// The json file is obtained by downloading it from the google console.
        /// </summary>
        [GMailSetting]
        [ReportingLayout("Json Key Path", "Source Platform Server Settings", 100.1f)]
        [PersistedFile]
        public string ExportGoogleJsonPath
        {
            get { return cak; }
            set { cak = value; }
        }

        /// <summary>
        /// The Service Account E-Mail address that is used to authenticate a client. <seealso cref="GMailAdminName"/>
        /// The Service Account E-Mail can be found in the Google Console in "Service Account" info.
        /// </summary>
        [GMailSetting(Sanitize = true)]
        [ReportingLayout("Service Account Email Address", "Source Platform Server Settings", 100.2f)]
        public string ExportGoogleServiceAccountEmail
        {
            get { return _googleExportServiceAccount; }
            set { _googleExportServiceAccount = value; }
        }

        /// <summary>
        /// The maximum time to sleep for during a "Retry-After" response
        /// </summary>
        [GMailSetting]
        public int GoogleMaxRetryAfterSleepTime
        {
            // This has no reporting layout, so it does not appear in the settings report.
            get { return cam; }
            set { cam = value; }
        }

        /// <summary>
        /// Contains the location of the Exchange server used as the migration source
        /// Example: https://exchange.contoso.com
        /// </summary>
        [ExchangeSetting(Sanitize = true)]
        [ReportingLayout("Exchange Server Address", "Source Platform Server Settings", 23f)]
        public string ExchangeServerAddress
        {
            [DebuggerStepThrough] get { return can; }
            [DebuggerStepThrough] set { can = value; }
        }

        /// <summary>
        /// Contains the username of the Exchange account used to gain access to the source Exchange mailbox
        /// </summary>
        [ExchangeSetting(Sanitize = true)]
        [ReportingLayout("Exchange Server Username", "Source Platform Server Settings", 24f)]
        public string ExchangeUsername
        {
            [DebuggerStepThrough] get { return cao; }
            [DebuggerStepThrough] set { cao = value; }
        }

        /// <summary>
        /// Contains the password of the Exchange account that provides access to the source Exchange mailbox.
        /// </summary>
        [ExchangeSetting(Encrypt = true, Sanitize = true)]
        public string ExchangePassword
        {
            // This is marked for encryption and sanitizing, and it has no reporting layout, so the
            // value is not listed in reports.
            [DebuggerStepThrough] get { return cap; }
            [DebuggerStepThrough] set { cap = value; }
        }

        /// <summary>
        /// Contains the connection settings to use when communicating with an Exchange web service over HTTP.
        /// <list type="bullet">
        ///	<item><term>Invalid</term><description>Value was not set to a valid option</description></item>
        ///	<item><term>Http</term><description>Use non-encrypted connections to obtain Exchange web service information</description></item>
        ///	<item><term>Https</term><description>Use SSL encrypted connections to obtain Exchange web service information</description></item>
        /// </list>
        /// </summary>
        [ExchangeSetting]
        [ReportingLayout("Connection Protocol", "Source Platform Server Settings", 26f)]
        public ConnectionProtocol ConnectionProtocol
        {
            get { return _serverConnectionProtocol; }
            set { _serverConnectionProtocol = value; }
        }

        /// <summary>
        /// Contains the location of the Scalix server used as the migration source
        ///	Example: 10.0.0.0
        ///  Sanitize = true
        /// </summary>
        [ScalixSetting(Sanitize = true)]
        [ReportingLayout("Server Address", "Source Platform Server Settings", 41f)]
        public string ScalixServerAddress
        {
            get { return car; }
            set { car = value; }
        }

        /// <summary>
        /// Contains the server's port number that is used when retrieving user mailbox data. Defaults to 143.
        /// </summary>
        [ScalixSetting]
        [ReportingLayout("Port", "Source Platform Server Settings", 44f)]
        public int ScalixServerPort
        {
            get { return cas; }
            set { cas = value; }
        }

        /// <summary>
        /// Contains the username for an administrator user that has access to the source mailbox.
        /// </summary>
        [ScalixSetting(Sanitize = true)]
        [ReportingLayout("Admin User Name", "Source Platform Server Settings", 45f)]
        public string ScalixUsername
        {
            get { return cat; }
            set { cat = value; }
        }

        /// <summary>
        /// Contains the password that is used to access the source mailbox.
        /// </summary>
        [ScalixSetting(Encrypt = true, Sanitize = true)]
        public string ScalixPassword
        {
            // Encrypted and sanitized like the other passwords, and it has no reporting entry.
            get { return cau; }
            set { cau = value; }
        }

        /// <summary>
        /// Contains a semi-colon seperated list of server names that will be used in the connection URL.
        ///	Example: scalix1.contoso.com;scalix2.contoso.com
        /// </summary>
        [ScalixSetting(Sanitize = true)]
        [ReportingLayout("Server Names", "Source Platform Server Settings", 42f)]
        public string ScalixServerNames
        {
            // This is held as one string. Splitting on ';' is left to the code that uses it.
            get { return _scalixServerNames; }
            set { _scalixServerNames = value; }
        }

        /// <summary>
        /// Contains the connection settings to use when communicating with the Scalix server.
        ///	<list type="table">
        ///	  <item>
        ///		<term>Invalid</term>
        ///		<description>Value was not set to a valid option</description>
        ///	  </item>
        ///	  <item>
        ///		<term>Http</term>
        ///		<description>Use non-encrypted</description>
        ///	  </item>
        ///	  <item>
        ///		<term>Https</term>
        ///		<description>Use SSL encrypted</description>
        ///	  </item>
        ///	</list>
        /// </summary>
        [ScalixSetting]
        [ReportingLayout("Connection Protocol", "Source Platform Server Settings", 43f)]
        public ConnectionProtocol ScalixConnectionProtocol
        {
            get { return caw; }
            set { caw = value; }
        }

        /// <summary>
        /// Contains the full Email Test Address (ie. <email>user@contoso.com</email>) of a user from the Scalix Server
         /// Sanitize = true
        /// </summary>
        [ScalixSetting(Sanitize = true)]
        [ReportingLayout("Test Email Address", "Source Platform Server Settings", 46f)]
        public string ScalixTestUsername
        {
            get { return cax; }
            set { cax = value; }
        }

        /// <summary>
        /// Contains the name of a GroupWise Trusted Application used to connect to the Micro Focus GroupWise SDK.
        /// </summary>
        [GroupWiseSetting]
        public string GroupWiseTrustedAppName
        {
            // There is no reporting layout here, so the trusted application name and key are not
            // listed in reports.
            [DebuggerStepThrough] get { return _groupWiseTrustedAppName; }
            [DebuggerStepThrough] set { _groupWiseTrustedAppName = value; }
        }

        /// <summary>
        /// Contains the unique key of a GroupWise Trusted Application used to connect to the Micro Focus GroupWise SDK
        /// </summary>	
        [GroupWiseSetting]
        public string GroupWiseTrustedAppKey
        {
            [DebuggerStepThrough] get { return _groupWiseTrustedAppKey; }
            [DebuggerStepThrough] set { _groupWiseTrustedAppKey = value; }
        }

        /// <summary>
        /// Contains the Group Wise Post Office's SOAP port that is used to retrieve user mailbox data. Defaults to 1677.
        /// </summary>
        [MigrationReadinessAttribute("Settings_GroupWiseServerPort", "Settings_Prefix_Server")]
        [GroupWiseSetting]
        [ReportingLayout("Server Port", "Source Platform Server Settings", 11f)]
        public int GroupWiseServerPort
        {
            // This shares order value 11 with GroupWiseServerAddress in the same report category.
            [DebuggerStepThrough] get { return _groupWisePort; }
            [DebuggerStepThrough] set { _groupWisePort = value; }
        }

        /// <summary>
        /// Contains the port used to connect to the Admin WebService. 
        /// </summary>
        [MigrationReadinessAttribute("Settings_GroupWiseAdminPort", "Settings_Prefix_Server")]
        [GroupWiseSetting]
        [ReportingLayout("Admin Port", "Source Platform Server Settings", 11.1f)]
        public int GroupWiseAdminPort
        {
            [DebuggerStepThrough] get { return _groupWiseAdminPort; }
            [DebuggerStepThrough] set { _groupWiseAdminPort = value; }
        }

        /// <summary>
        /// Contains the Group Wise Post Office's server address that is used to retrieve user mailbox data.
        /// </summary>	
        [GroupWiseSetting(Sanitize = true)]
        [ReportingLayout("Server Address", "Source Platform Server Settings", 11f)]
        public string GroupWiseServerAddress
        {
            [DebuggerStepThrough] get { return _groupWiseServerAddress; }
            [DebuggerStepThrough] set { _groupWiseServerAddress = value; }
        }

        /// <summary>
        /// Contains the domain of the post office used when the uesr mailbox data.
        /// </summary>	
        [Category("Source Platform Server Settings")]
        [GroupWiseSetting]
        [ReportingLayout("Domain DN", "Source Platform Server Settings", 12f)]
        public string GroupWiseDomain
        {
            // This is the only setting in this file that also carries a Category attribute.
            [DebuggerStepThrough] get { return _groupWiseDomain; }
            [DebuggerStepThrough] set { _groupWiseDomain = value; }
        }

        /// <summary>
        /// Contains the path to the domain of the post office used when the user mailbox data.
        /// </summary>	
        [GroupWiseSetting]
        [ReportingLayout("Admin Domain Path", "Source Platform Server Settings", 20f)]
        public string GroupwiseAdminDomainPath
        {
            [DebuggerStepThrough] get { return cbe; }
            [DebuggerStepThrough] set { cbe = value; }
        }

        /// <summary>
        /// Contains the tree name used when retreiving user mailbox data.
        /// </summary>		
        [GroupWiseSetting]
        [ReportingLayout("Tree Name", "Source Platform Server Settings", 13f)]
        public string GroupWiseTreeName
        {
            [DebuggerStepThrough] get { return cbf; }
            [DebuggerStepThrough] set { cbf = value; }
        }

        /// <summary>
        /// Contains the user name of the account that has full access to Group Wise mailboxes.
        /// </summary>		
        [GroupWiseSetting(Sanitize = true)]
        [ReportingLayout("Admin Name", "Source Platform Server Settings", 14f)]
        public string GroupwiseUserName
        {
            get { return cbg; }
            set { cbg = value; }
        }

        /// <summary>
        /// Contains the password of the account that has full access to Group Wise mailboxes.
        /// </summary>		
        [GroupWiseSetting(Encrypt = true, Sanitize = true)]
        [ReportingLayout("Password", "Source Platform Server Settings", 14.1f)]
        public string GroupwisePassword
        {
            // This password, unlike the others, also has a reporting layout. Sanitize is set on it
            // as well.
            get { return cbh; }
            set { cbh = value; }
        }

        /// <summary>
        /// If ConfigurationGenerationTool.exe or ExportTool.exe source platform is GroupWise. Use this parameter to specify if you want to use System Address Book or a Post Office to retrieve the user list.
        /// False means use Post Office.
        /// </summary>
        [GroupWiseSetting]
        [ReportingLayout("Use System Address Book", "Source Platform Server Settings", 21f)]
        public bool GroupWiseUsersFromSystemAddressBook
        {
            get { return cbi; }
            set { cbi = value; }
        }	
        /// <summary>
        /// The Notes server host name associated with the Notes user account being migrated
        /// Sanitize = true
        /// </summary>
        [NotesSetting(Sanitize = true)]
        [ReportingLayout("Server Address", "Source Platform Server Settings", 16f)]
        public string NotesServerAddress
        {
            get { return _notesServerAddress; }
            set { _notesServerAddress = value; }
        }

        /// <summary>
        /// Contains the location of the Notes ID file associated with the server 
        /// </summary>
        [NotesSetting]
        [ReportingLayout("Id File Path", "Source Platform Server Settings", 17f)]
        public string NotesIdPath
        {
            get { return _notesIdFile; }
            set { _notesIdFile = value; }
        }

        /// <summary>
        /// Contains the username for an administrator account on the Notes server with access to all user databases
        /// Sanitize = true
        /// </summary>	
        [NotesSetting(Sanitize = true)]
        [ReportingLayout("Notes Admin Username", "Source Platform Server Settings", 18f)]
        public string NotesAdminUsername
        {
            get { return cbl; }
            set { cbl = value; }
        }

        /// <summary>
        /// Contains the password for an administrator account on the Notes server with access to all user databases
        /// Sanitize = true, Encrypt = true
        /// </summary>
        [NotesSetting(Encrypt = true, Sanitize = true)]
        public string NotesAdminPassword
        {
            // Encrypted and sanitized, and it is not included in the report layout.
            get { return cbm; }
            set { cbm = value; }
        }

        /// <summary>
        /// Contains the file path where the user directory for the Notes server is located
        /// </summary>		
        [MigrationReadinessAttribute("Settings_NotesUserDatabase", "Settings_Prefix_Database")]
        [NotesSetting]
        [ReportingLayout("User Database", "Source Platform Server Settings", 19f)]
        public string NotesUserDatabase
        {
            get { return cbn; }
            set { cbn = value; }
        }

        /// <summary>
        /// Contains the name of the view within the Notes database that contains the user name list.
        /// </summary>		
        [MigrationReadinessAttribute("Settings_NotesUserView", "Settings_Prefix_Database")]
        [NotesSetting]
        [ReportingLayout("User View", "Source Platform Server Settings", 20f)]
        public string NotesUserView
        {
            get { return cbo; }
            set { cbo = value; }
        }

        /// <summary>
        /// Contains the file path where the resource directory for the Notes server is located.
        /// </summary>		
        [MigrationReadinessAttribute("Settings_NotesResourceDatabase", "Settings_Prefix_Database")]
        [NotesSetting]
        [ReportingLayout("Resource Database", "Source Platform Server Settings", 21f)]
        public string NotesResourceDatabase
        {
            get { return cbp; }
            set { cbp = value; }
        }

        /// <summary>
        ///  Contains the semicolon separated list of views in the resource database that hold shared mailbox data.
        /// Example: "($Rooms);($Resources)"
        /// </summary>
        [MigrationReadinessAttribute("Settings_NotesResourceViews", "Settings_Prefix_Database")]
        [NotesSetting]
        [ReportingLayout("Resource View", "Source Platform Server Settings", 22f)]
        public List<string> NotesResourceViews
        {
            // Unlike the Scalix server names, this is stored as a list, one view per entry.
            get { return cbq; }
            set { cbq = value; }
        }

        /// <summary>
        /// Contains the field name of the Notes Field used for the new import name. Defaults to "FullName".
        /// If the value of the field contains an @ symbol, then only the part before the @ symbol is used.
        /// </summary>
        [MigrationReadinessAttribute("Settings_NotesImportNameField", "Settings_Prefix_Database")]
        [NotesSetting]
        [ReportingLayout("Notes Import Name Field", "Source Platform Server Settings", 24f)]
        public string NotesImportNameField
        {
            get { return cbr; }
            set { cbr = value; }
        }

        /// <summary>
        /// Contains the Windows username if the logontype is Windows.
        /// domain\\username.
        /// username@domain.com.
        /// Sanitize = true, Encrypt = true
        /// </summary>		
        [NotesSetting(Encrypt = true, Sanitize = true)]
        public string NotesWindowsUserName
        {
            // The user name is encrypted as well as the password, unlike the other user names in
            // this class.
            get { return cbs; }
            set { cbs = value; }
        }

        /// <summary>
        /// Contains the Windows password associated with the account, if the logontype is Windows.
        /// Sanitize = true, Encrypt = true
        /// </summary>		
        [NotesSetting(Encrypt = true, Sanitize = true)]
        public string NotesWindowsPassword
        {
            get { return cbt; }
            set { cbt = value; }
        }

        /// <summary>
        /// Contains the option values for the type of authentication to use to authenticate OAuth2 or IBM Traveler.
        /// </summary>		
        [NotesSetting]
        [ReportingLayout("Notes Logon Type", "Source Platform Server Settings", 25f)]
        public LogonType NotesLogonType
        {
            get { return cbu; }
            set { cbu = value; }
        }

        /// <summary>
        /// Contains the Admin account used when exporting from the Google domain.
        /// </summary>
        [GoogleExportSetting(Sanitize = true)]
        [ReportingLayout("Admin Email", "Source Platform Server Settings", 75f)]
        public string GoogleExportAdminName
        {
            get { return _googleExportAdminUser; }
            set { _googleExportAdminUser = value; }
        }

        /// <summary>
        /// Contains the TestUser account used when importing to the Google domain.
        /// </summary>	
        [GoogleExportSetting(Sanitize = true)]
        [ReportingLayout("Test User Email", "Source Platform Server Settings", 75.1f)]
        public string GoogleExportTestName
        {
            get { return cbw; }
            set { cbw = value; }
        }

        /// <summary>
        /// Contains the domain of the of the Google account where the users currently are stored.
        /// </summary>	
        [GoogleExportSetting]
        [ReportingLayout("Domain Name", "Source Platform Server Settings", 74f)]
        public string GoogleExportDomain
        {
            get { return _googleExportDomain; }
            set { _googleExportDomain = value; }
        }

        /// <summary>
        /// True if the throttling of the Gmail discovery request for export will be enabled.
        /// False will be no throttling.
        /// </summary>
        [GoogleExportSetting]
        [ReportingLayout("Enable Gmail discovery throttling", "Source Platform Server Settings", 74f)]
        public bool GmailDiscoveryThrottleEnabled
        {
            // These three discovery throttling settings share order value 74 with
            // GoogleExportDomain.
            get { return cby; }
            set { cby = value; }
        }

        /// <summary>
        /// Contains the configuration for the Gmail discovery API request per second limit .
        /// </summary>
        [GoogleExportSetting]
        [ReportingLayout("Gmail discovery request per second limit", "Source Platform Server Settings", 74f)]
        public int GmailDiscoveryRequestPerSecondLimit
        {
            get { return cbz; }
            set { cbz = value; }
        }

        /// <summary>
        /// Contains the configuration for the Gmail discovery request per 100 seconds limit .
        /// </summary>
        [GoogleExportSetting]
        [ReportingLayout("Gmail discovery request per 100 seconds limit", "Source Platform Server Settings", 74f)]
        public int GmailDiscoveryRequestPerHundredSecondsLimit
        {
            get { return cca; }
            set { cca = value; }
        }

        /// <summary>
        /// Set this attribute to true is if the source system is using an Office 365 (ExchangeWs) plan, where the export name (formatted Mail Address) is <::>firstname.lastname@source.com
        /// This attribute is used by the ExportTool when exporting from an office 365 platform, where the textual filter have the wrong format
        /// in the mailbox properties. Example firstname.lastname@source.onmicrosoft.com. Also when setup with an Office 365 for Education plan. 
        /// </summary>
        [ExchangeWsSetting]
        public O365Plan Office365PlanOption
        {
            // This uses expression-bodied accessors, but they behave the same as the other plain
            // get and set pairs.
            get => ccb;
            set => ccb = value;
        }
        
        /// <summary>
        /// ExchangeWebServicesVersion
        /// </summary>
        [MigrationReadinessAttribute("Settings_ExchangeWsRequestVersion", "Settings_Prefix_Authentication")]
        [ExchangeWsSetting]
        public Common.ExchangeVersion ExchangeWsRequestVersion
        {
            // There is no reporting layout, so the requested web services version is not shown in
            // reports.
            get { return _exchangeWsVersion; }
            set { _exchangeWsVersion = value; }
        }

        /// <summary>
        /// Contains the URL that will be used as the Autodiscover service. The Autodiscover service is a Web service that returns information related to EWS URLs, the user's e-mail address, and other user information.
        /// Sanitize = true
        /// </summary>
        [ExchangeWsSetting(Sanitize = true)]
        [ReportingLayout("Auto Discovery URL", "Destination Platform Server Settings", 90f)]
        public string ExchangeWsAutoDiscoveryUrl
        {
            get { return _exchangeWsAutodiscoverUrl; }
            set { _exchangeWsAutodiscoverUrl = value; }
        }

        /// <summary>
        /// Contains the name of the Exchange administrator account that has impersonation rights over all the target Exchange mailboxes.
        ///	Example: administrator@contoso.com
        ///	Sanitize = true
        /// </summary>		
        [ExchangeWsSetting(Sanitize = true)]
        [ReportingLayout("Admin Name", "Destination Platform Server Settings", 87f)]
        public string ExchangeWsAdminName
        {
            get { return cce; }
            set { cce = value; }
        }

        /// <summary>
        /// Contains the password to authenticate the Exchange administrator account that has impersonation rights over all the target Exchange mailboxes.
        ///	Sanitize = true, Encrypt = true
        /// </summary>		
        [ExchangeWsSetting(Encrypt = true, Sanitize = true)]
        public string ExchangeWsAdminPassword
        {
            // Encrypted and sanitized, with no report entry.
            get { return ccf; }
            set { ccf = value; }
        }

        /// <summary>
        /// Contains the domain name of the destination Exchange server.
        /// </summary>	
        [ExchangeWsSetting]
        [ReportingLayout("Domain Name", "Destination Platform Server Settings", 86f)]
        public string ExchangeWsDomainName
        {
            get { return _exchangeWsDomainName; }
            set { _exchangeWsDomainName = value; }
        }
 
        /// <summary>
        /// Microsoft Graph Client Id with Permissions required for the Office365 Exchange User Accounts
        /// <ul>
        /// <li>GroupMember.ReadWrite.All (Create, Update and Delete Groups, Member may be required in a future version)</li>
        /// <li>Mail.Read (Read mailbox required for users that should be migrated in Compliance mode)</li>
        /// <li>MailboxSettings.Read (Read mailbox required for users that should be migrated in Compliance mode) </li>
        /// <li>User.Read.All (Read Users, users need to be read and also member to create groups and membership may be required in a future version)</li>
        /// </ul>
        /// </summary>
        [MigrationReadinessAttribute("Settings_MicrosoftGraphClientId", "Settings_Prefix_Office_Groups")]
        [ExchangeWsSetting]
        [ReportingLayout("Application Permissions. Application (client) ID", "Destination Platform Server Settings", 86f)]
        public string MicrosoftGraphClientId
        {
            // This shares readiness key and order value 86 with the delegated client id and the
            // domain name.
            get { return cch; }
            set { cch = value; }
        }
        
        /// <summary>
        /// Microsoft Graph Client Id with Delegated Permissions required for the Office365 Exchange User Accounts
        /// <ul>
        /// <li>GroupMember.ReadWrite.All (Create, Update and Delete Groups, Member may be required in a future version)</li>
        /// <li>Mail.Read (Read mailbox required for users that should be migrated in Compliance mode)</li>
        /// <li>MailboxSettings.Read (Read mailbox required for users that should be migrated in Compliance mode )</li>
        /// <li>User.Read.All (Read Users, users need to be read and also member to create groups and membership may be required in a future version)</li>
        /// </ul>
        /// </summary>
        /// <remarks>
        /// The Microsoft .NET Graph API is not supporting the required functionally for "Delegated Permissions", it only
        /// supports the types that can use "Application Permissions" the documentation for .NET Graph doesn't 
        /// clearly state this is true.
        /// 
        /// This property is currently not used for any function.
        /// </remarks>
        [MigrationReadinessAttribute("Settings_MicrosoftGraphClientId", "Settings_Prefix_Office_Groups")]
        [ExchangeWsSetting]
        [ReportingLayout("Delegated Permissions. Application (client) ID", "Destination Platform Server Settings", 86f)]
        public string MicrosoftGraphClientIdDelegated
        {
            // This uses the same readiness key as MicrosoftGraphClientId, so both are checked
            // under one readiness entry.
            get { return cci; }
            set { cci = value; }
        }
        
        /// <summary>
        /// Used for the Microsoft Graph Client Id
        /// </summary>
        [ExchangeWsSetting(Encrypt = true, Sanitize = true)]
        public string MicrosoftGraphClientSecret
        {
            // The client secret is encrypted and sanitized, and it is not listed in reports.
            get { return ccj; }
            set { ccj = value; }
        }

        /// <summary>
        /// Works when the nondefaultOneDrive flag is set to false, i.e. the entire share point is used as source and the default document libary is the target
        /// </summary>
        [MigrationReadinessAttribute("Settings_SharePointDefaultDocumentLibraryName", "Settings_Prefix_Office_Groups")]
        [ExchangeWsSetting]
        [ReportingLayout("Default SharePoint Document Library Name", "Destination Platform Migration Settings", 86f)]
        public string SharePointDefaultDocumentLibraryName
        {
            // This is reported under "Destination Platform Migration Settings", not the server
            // settings category that the other settings here use.
            get { return _sharePointDocumentLibraryName; }
            set { _sharePointDocumentLibraryName = value; }
        }
    }
}
