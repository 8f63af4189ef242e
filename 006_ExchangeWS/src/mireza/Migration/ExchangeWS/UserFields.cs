/*
 * Gathers string constants for user and recipient property names, so lookups across the program
 * share one spelling. Every constant's value is exactly the text of its own identifier; for
 * example, UserPrincipalName holds "UserPrincipalName". Renaming a constant leaves its value
 * unchanged, but editing a value changes every lookup that uses it. Because the members are const,
 * C# copies the values into each calling assembly at compile time. Code built against an older
 * copy keeps the old text until it is rebuilt.
 */
namespace mireza.Migration.ExchangeWS
{
    /// <summary>
    /// A static-style holder with no state and no behavior; only its constants are meant to be
    /// used. Letter case in each value is significant wherever the value is compared to a property
    /// name with a case-sensitive comparison.
    /// </summary>
    public class UserFields
    {
        /// <summary>
        /// PSComputerName
        /// </summary>
        public const string PSComputerName = "PSComputerName";

        /// <summary>
        /// RunspaceId
        /// </summary>
        public const string RunspaceId = "RunspaceId";

        /// <summary>
        /// IsSecurityPrincipal
        /// </summary>
        public const string IsSecurityPrincipal = "IsSecurityPrincipal";

        /// <summary>
        /// SamAccountName
        /// </summary>
        public const string SamAccountName = "SamAccountName";

        /// <summary>
        /// Sid
        /// </summary>
        public const string Sid = "Sid";

        /// <summary>
        /// SidHistory
        /// </summary>
        public const string SidHistory = "SidHistory";

        /// <summary>
        /// UserPrincipalName, aka "username in principal namespace"
        /// </summary>
        public const string UserPrincipalName = "UserPrincipalName";

        /// <summary>
        /// ResetPasswordOnNextLogon
        /// </summary>
        public const string ResetPasswordOnNextLogon = "ResetPasswordOnNextLogon";

        /// <summary>
        /// CertificateSubject
        /// </summary>
        public const string CertificateSubject = "CertificateSubject";

        /// <summary>
        /// RemotePowerShellEnabled
        /// </summary>
        public const string RemotePowerShellEnabled = "RemotePowerShellEnabled";

        /// <summary>
        /// WindowsLiveID
        /// </summary>
        public const string WindowsLiveID = "WindowsLiveID";

        /// <summary>
        /// MicrosoftOnlineServicesID
        /// </summary>
        public const string MicrosoftOnlineServicesID = "MicrosoftOnlineServicesID";

        /// <summary>
        /// NetID
        /// </summary>
        public const string NetID = "NetID";

        /// <summary>
        /// UserAccountControl
        /// </summary>
        public const string UserAccountControl = "UserAccountControl";

        /// <summary>
        /// OrganizationalUnit
        /// </summary>
        public const string OrganizationalUnit = "OrganizationalUnit";

        /// <summary>
        /// IsLinked
        /// </summary>
        public const string IsLinked = "IsLinked";

        /// <summary>
        /// LinkedMasterAccount
        /// </summary>
        public const string LinkedMasterAccount = "LinkedMasterAccount";

        /// <summary>
        /// AssistantName
        /// </summary>
        public const string AssistantName = "AssistantName";

        /// <summary>
        /// City
        /// </summary>
        public const string City = "City";

        /// <summary>
        /// Company
        /// </summary>
        public const string Company = "Company";

        /// <summary>
        /// CountryOrRegion
        /// </summary>
        public const string CountryOrRegion = "CountryOrRegion";

        /// <summary>
        /// Department
        /// </summary>
        public const string Department = "Department";

        /// <summary>
        /// DirectReports
        /// </summary>
        public const string DirectReports = "DirectReports";

        /// <summary>
        /// DisplayName
        /// </summary>
        public const string DisplayName = "DisplayName";

        /// <summary>
        /// Fax
        /// </summary>
        public const string Fax = "Fax";

        /// <summary>
        /// FirstName
        /// </summary>
        public const string FirstName = "FirstName";

        /// <summary>
        /// HomePhone
        /// </summary>
        public const string HomePhone = "HomePhone";

        /// <summary>
        /// Initials
        /// </summary>
        public const string Initials = "Initials";

        /// <summary>
        /// LastName
        /// </summary>
        public const string LastName = "LastName";

        /// <summary>
        /// Manager
        /// </summary>
        public const string Manager = "Manager";

        /// <summary>
        /// MobilePhone
        /// </summary>
        public const string MobilePhone = "MobilePhone";

        /// <summary>
        /// Notes
        /// </summary>
        public const string Notes = "Notes";

        /// <summary>
        /// Office
        /// </summary>
        public const string Office = "Office";

        /// <summary>
        /// OtherFax
        /// </summary>
        public const string OtherFax = "OtherFax";

        /// <summary>
        /// OtherHomePhone
        /// </summary>
        public const string OtherHomePhone = "OtherHomePhone";

        /// <summary>
        /// OtherTelephone
        /// </summary>
        public const string OtherTelephone = "OtherTelephone";

        /// <summary>
        /// Pager
        /// </summary>
        public const string Pager = "Pager";

        /// <summary>
        /// Phone
        /// </summary>
        public const string Phone = "Phone";

        /// <summary>
        /// PhoneticDisplayName
        /// </summary>
        public const string PhoneticDisplayName = "PhoneticDisplayName";

        /// <summary>
        /// PostalCode
        /// </summary>
        public const string PostalCode = "PostalCode";

        /// <summary>
        /// PostOfficeBox
        /// </summary>
        public const string PostOfficeBox = "PostOfficeBox";

        /// <summary>
        /// RecipientType
        /// </summary>
        public const string RecipientType = "RecipientType";

        /// <summary>
        /// RecipientTypeDetails
        /// </summary>
        public const string RecipientTypeDetails = "RecipientTypeDetails";

        /// <summary>
        /// SimpleDisplayName
        /// </summary>
        public const string SimpleDisplayName = "SimpleDisplayName";

        /// <summary>
        /// StateOrProvince
        /// </summary>
        public const string StateOrProvince = "StateOrProvince";

        /// <summary>
        /// StreetAddress
        /// </summary>
        public const string StreetAddress = "StreetAddress";

        /// <summary>
        /// Title
        /// </summary>
        public const string Title = "Title";

        /// <summary>
        /// UMDialPlan
        /// </summary>
        public const string UMDialPlan = "UMDialPlan";

        /// <summary>
        /// UMDtmfMap
        /// </summary>
        public const string UMDtmfMap = "UMDtmfMap";

        /// <summary>
        /// AllowUMCallsFromNonUsers
        /// </summary>
        public const string AllowUMCallsFromNonUsers = "AllowUMCallsFromNonUsers";

        /// <summary>
        /// WebPage
        /// </summary>
        public const string WebPage = "WebPage";

        /// <summary>
        /// TelephoneAssistant
        /// </summary>
        public const string TelephoneAssistant = "TelephoneAssistant";

        /// <summary>
        /// WindowsEmailAddress
        /// </summary>
        public const string WindowsEmailAddress = "WindowsEmailAddress";

        /// <summary>
        /// UMCallingLineIds
        /// </summary>
        public const string UMCallingLineIds = "UMCallingLineIds";

        /// <summary>
        /// SeniorityIndex
        /// </summary>
        public const string SeniorityIndex = "SeniorityIndex";

        /// <summary>
        /// VoiceMailSettings
        /// </summary>
        public const string VoiceMailSettings = "VoiceMailSettings";

        /// <summary>
        /// IsValid
        /// </summary>
        public const string IsValid = "IsValid";

        /// <summary>
        /// ExchangeVersion
        /// </summary>
        public const string ExchangeVersion = "ExchangeVersion";

        /// <summary>
        /// Name
        /// </summary>
        public const string Name = "Name";

        /// <summary>
        /// DistinguishedName
        /// </summary>
        public const string DistinguishedName = "DistinguishedName";

        /// <summary>
        /// Identity
        /// </summary>
        public const string Identity = "Identity";

        /// <summary>
        /// Guid
        /// </summary>
        public const string Guid = "Guid";

        /// <summary>
        /// ObjectCategory
        /// </summary>
        public const string ObjectCategory = "ObjectCategory";

        /// <summary>
        /// ObjectClass
        /// </summary>
        public const string ObjectClass = "ObjectClass";

        /// <summary>
        /// WhenChanged
        /// </summary>
        public const string WhenChanged = "WhenChanged";

        /// <summary>
        /// WhenCreated
        /// </summary>
        public const string WhenCreated = "WhenCreated";

        /// <summary>
        /// WhenChangedUTC
        /// </summary>
        public const string WhenChangedUTC = "WhenChangedUTC";

        /// <summary>
        /// WhenCreatedUTC
        /// </summary>
        public const string WhenCreatedUTC = "WhenCreatedUTC";

        /// <summary>
        /// OrganizationId
        /// </summary>
        public const string OrganizationId = "OrganizationId";

        /// <summary>
        /// OriginatingServer
        /// </summary>
        public const string OriginatingServer = "OriginatingServer";

        /// <summary>
        /// PrimarySmtpAddress
        /// </summary>
        public const string PrimarySmtpAddress = "PrimarySmtpAddress";
    }
}
