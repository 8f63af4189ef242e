using System.ComponentModel;
using mireza.Common;
using mireza.Migration.Core;

/// <summary>
/// Settings page of the migration settings panel. Client connection options: the proxy and the SSL certificate check.
/// MigrationSettingsPanel.CopyConfigurationProperties copies each public property to and from the
/// Configuration property of the same name.
/// </summary>
internal sealed class ClientSettings
{
    private ProxyType _defaultProxy;
    private string _proxyAddress;
    private string _proxyUserName;
    private string _proxyPassword;
    private bool _validateSSLCertificates;

    public ClientSettings()
    {
    }

    [Category("Proxy Settings")]
    [TypeConverter(typeof(CommonEnumConverter))]
    [DisplayName("Proxy Type")]
    [Description("Which proxy the connections use.")]
    public ProxyType DefaultProxy { get => _defaultProxy; set => _defaultProxy = value; }

    [Category("Proxy Settings")]
    [DisplayName("Proxy Address")]
    [Description("Address of the proxy.")]
    public string ProxyAddress { get => _proxyAddress; set => _proxyAddress = value; }

    [Category("Proxy Settings")]
    [DisplayName("Proxy Username")]
    [Description("User name for the proxy.")]
    public string ProxyUserName { get => _proxyUserName; set => _proxyUserName = value; }

    [Category("Proxy Settings")]
    [PasswordPropertyText(true)]
    [DisplayName("Proxy Password")]
    [Description("Password for the proxy.")]
    public string ProxyPassword { get => _proxyPassword; set => _proxyPassword = value; }

    [Category("Other Options")]
    [DisplayName("Validate SSL Certificates")]
    [Description("Reject servers whose SSL certificate is not valid.")]
    public bool ValidateSSLCertificates { get => _validateSSLCertificates; set => _validateSSLCertificates = value; }
}
