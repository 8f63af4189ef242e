using System.Linq;
using PoweredBy.Domain.Attributes;

namespace PoweredBy.Domain.ConfigurationModels.Domain;
/// <summary>
/// Import-side account settings; the keys carry no suffix, unlike the Export keys in
/// BaseOfficeExchangeExport, so the two sets never overwrite each other.
/// </summary>
public abstract class BaseOfficeExchangeImport
{
    private string adminName;
    /// <summary>
    /// BaseOfficeExchangeImport constructor
    /// </summary>
    protected BaseOfficeExchangeImport()
    {
    }
    /// <summary>
    /// Gets or sets the Microsoft Exchange On-Premises admin account name that will be used throughout the application (system wide)
    /// </summary>
    [ConfigurationMap("ExchangeWsAdminName")]
    public string AdminName
    {
        get
        {
            return adminName;
        }
        set
        {
            adminName = value;
        }
    }
    private string domainName;

    /// <summary>
    /// Gets or sets the Microsoft Exchange On-Premises admin account domain name that will be used throughout the application (system wide) 
    /// </summary>
    [ConfigurationMap("ExchangeWsDomainName")]
    public string DomainName
    {
        get
        {
            return domainName;
        }
        set
        {
            domainName = value;
        }
    }

    /// <summary>
    /// Stored as given; nothing here checks that the value is an email address or that the account
    /// exists.
    /// </summary>
    private string testUserName;
    /// <summary>
    /// Gets or sets the Microsoft Exchange On-Premises test email account - this option will be used in our code to find the public folders as this account has full rights over the entire exchange server.
    /// This email address and this setting are very important from backend point of sight!
    /// </summary>
    [ConfigurationMap("ExchangeWsTestUserName")]
    public string TestUserName
    {
        get
        {
            return testUserName;
        }
        set
        {
            testUserName = value;
        }
    }
}
