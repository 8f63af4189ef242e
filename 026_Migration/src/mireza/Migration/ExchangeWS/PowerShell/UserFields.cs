/*
 * Holds the property names of an Exchange user object as string constants, grouped by the kind of
 * data they describe, so code that reads or selects user fields from PowerShell results can share
 * one spelling. Each constant's value is identical to its identifier. Because they are const, the
 * strings are copied into calling assemblies at compile time, so changing a value has no effect on
 * a caller until that caller is rebuilt. The class has no members other than constants and no
 * behaviour of its own.
 */
namespace mireza.Migration.ExchangeWS.PowerShell
{
    /// <summary>
    /// Renaming a constant is a source change for callers, but changing its string value changes
    /// which property name is looked up or requested, so keep each value matching the real property
    /// name.
    /// </summary>
    public class UserFields
    {
        // Identity
        public const string PSComputerName = "PSComputerName";
        /// <summary>
        /// PowerShell remoting adds RunspaceId, like PSComputerName above, to objects it returns,
        /// so these two describe the session rather than the user.
        /// </summary>
        public const string RunspaceId = "RunspaceId";
        public const string IsSecurityPrincipal = "IsSecurityPrincipal";
        public const string SamAccountName = "SamAccountName";
        public const string Sid = "Sid";
        /// <summary>
        /// SidHistory sits next to Sid as a separate field, so code that needs every security
        /// identifier of a user has to read both.
        /// </summary>
        public const string SidHistory = "SidHistory";
        public const string UserPrincipalName = "UserPrincipalName";
        public const string ResetPasswordOnNextLogon = "ResetPasswordOnNextLogon";
        public const string CertificateSubject = "CertificateSubject";
        public const string RemotePowerShellEnabled = "RemotePowerShellEnabled";
        public const string WindowsLiveID = "WindowsLiveID";
        public const string MicrosoftOnlineServicesID = "MicrosoftOnlineServicesID";
        public const string NetID = "NetID";
        public const string UserAccountControl = "UserAccountControl";
        public const string OrganizationalUnit = "OrganizationalUnit";
        public const string IsLinked = "IsLinked";
        public const string LinkedMasterAccount = "LinkedMasterAccount";

        // User Information
        public const string AssistantName = "AssistantName";
        public const string City = "City";
        public const string Company = "Company";
        public const string CountryOrRegion = "CountryOrRegion";
        public const string Department = "Department";
        public const string DirectReports = "DirectReports";
        /// <summary>
        /// Same string as UnifiedGroupFields.DisplayName, so one lookup written against this name
        /// works for both kinds of object.
        /// </summary>
        public const string DisplayName = "DisplayName";
        public const string Fax = "Fax";
        public const string FirstName = "FirstName";
        public const string HomePhone = "HomePhone";
        public const string Initials = "Initials";
        public const string LastName = "LastName";
        public const string Manager = "Manager";
        public const string MobilePhone = "MobilePhone";
        public const string Notes = "Notes";
        public const string Office = "Office";
        public const string OtherFax = "OtherFax";
        public const string OtherHomePhone = "OtherHomePhone";
        public const string OtherTelephone = "OtherTelephone";
        public const string Pager = "Pager";
        public const string Phone = "Phone";
        public const string PhoneticDisplayName = "PhoneticDisplayName";
        public const string PostalCode = "PostalCode";
        public const string PostOfficeBox = "PostOfficeBox";
        /// <summary>
        /// RecipientType and RecipientTypeDetails are two separate fields; filters on one do not
        /// match values of the other.
        /// </summary>
        public const string RecipientType = "RecipientType";
        public const string RecipientTypeDetails = "RecipientTypeDetails";
        public const string SimpleDisplayName = "SimpleDisplayName";
        public const string StateOrProvince = "StateOrProvince";
        public const string StreetAddress = "StreetAddress";
        public const string Title = "Title";
        public const string UMDialPlan = "UMDialPlan";
        public const string UMDtmfMap = "UMDtmfMap";
        public const string AllowUMCallsFromNonUsers = "AllowUMCallsFromNonUsers";
        public const string WebPage = "WebPage";

        // Exchange Information
        public const string TelephoneAssistant = "TelephoneAssistant";
        /// <summary>
        /// WindowsEmailAddress is a separate field from PrimarySmtpAddress at the end of this
        /// class; the two are read under different names.
        /// </summary>
        public const string WindowsEmailAddress = "WindowsEmailAddress";
        public const string UMCallingLineIds = "UMCallingLineIds";
        public const string SeniorityIndex = "SeniorityIndex";
        public const string VoiceMailSettings = "VoiceMailSettings";
        public const string IsValid = "IsValid";
        public const string ExchangeVersion = "ExchangeVersion";

        // System Attributes
        public const string Name = "Name";
        public const string DistinguishedName = "DistinguishedName";
        /// <summary>
        /// Identity, Name, DistinguishedName and Guid are separate entries, so code that matches
        /// users must choose one key and keep to it.
        /// </summary>
        public const string Identity = "Identity";
        public const string Guid = "Guid";
        public const string ObjectCategory = "ObjectCategory";
        public const string ObjectClass = "ObjectClass";
        public const string WhenChanged = "WhenChanged";
        public const string WhenCreated = "WhenCreated";
        /// <summary>
        /// The UTC variants are distinct names from WhenChanged and WhenCreated above, so a lookup
        /// by one name never returns the other.
        /// </summary>
        public const string WhenChangedUTC = "WhenChangedUTC";
        public const string WhenCreatedUTC = "WhenCreatedUTC";
        public const string OrganizationId = "OrganizationId";
        public const string OriginatingServer = "OriginatingServer";

        // Email Addresses
        public const string PrimarySmtpAddress = "PrimarySmtpAddress";
    }
}
