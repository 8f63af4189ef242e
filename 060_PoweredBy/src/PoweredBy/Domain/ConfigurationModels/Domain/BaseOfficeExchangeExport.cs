using System.Linq;
using PoweredBy.Domain.Attributes;

namespace PoweredBy.Domain.ConfigurationModels.Domain;

/// <summary>
/// Export-side counterpart of BaseOfficeExchangeImport; the properties match but map to keys ending
/// in Export, so source and target accounts are configured separately.
/// </summary>
public abstract class BaseOfficeExchangeExport
{
    private string adminName;
    /// <summary>
    /// BaseOfficeExchangeExport constructor
    /// </summary>
    protected BaseOfficeExchangeExport()
    {
    }
    /// <summary>
    /// Gets or sets the Microsoft Exchange On-Premises admin account name that will be used throughout the application (system wide)
    /// </summary>
    [ConfigurationMap("ExchangeWsAdminNameExport")]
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
    [ConfigurationMap("ExchangeWsDomainNameExport")]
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
    /// No format check is applied to this address here; an empty value is kept as it is.
    /// </summary>
    private string testUserName;
    /// <summary>
    /// Gets or sets the Microsoft Exchange On-Premises test email account - this option will be used in our code to find the public folders as this account has full rights over the entire exchange server.
    /// This email address and this setting are very important from backend point of sight!
    /// </summary>
    [ConfigurationMap("ExchangeWsTestUserNameExport")]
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
