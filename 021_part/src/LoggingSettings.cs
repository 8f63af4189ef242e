using System.ComponentModel;
using mireza.Common;
using mireza.Migration.Core;

/// <summary>
/// Settings page of the migration settings panel. Logging options: the trace level and the tracing of web and folder requests.
/// MigrationSettingsPanel.CopyConfigurationProperties copies each public property to and from the
/// Configuration property of the same name.
/// </summary>
internal sealed class LoggingSettings
{
    private DebugLevel _traceLevel;
    private bool _traceGoogleWebRequests;
    private bool _traceMicrosoftGraphWebRequests;
    private bool _traceScalixFolderRequests;

    public LoggingSettings()
    {
    }

    [Category("Logging")]
    [TypeConverter(typeof(CommonEnumConverter))]
    [DisplayName("Trace Level")]
    [Description("How much the migration writes to its log.")]
    public DebugLevel TraceLevel { get => _traceLevel; set => _traceLevel = value; }

    [Category("Logging")]
    [DisplayName("Trace Web Requests")]
    [Description("Write the Google web requests to the log.")]
    public bool TraceGoogleWebRequests { get => _traceGoogleWebRequests; set => _traceGoogleWebRequests = value; }

    [Category("Logging")]
    [DisplayName("Trace Microsoft Graph Web Requests")]
    [Description("Write the Microsoft Graph web requests to the log.")]
    public bool TraceMicrosoftGraphWebRequests { get => _traceMicrosoftGraphWebRequests; set => _traceMicrosoftGraphWebRequests = value; }

    [Category("Logging")]
    [DisplayName("Trace Scalix Folder Requests")]
    [Description("Write the Scalix folder requests to the log.")]
    public bool TraceScalixFolderRequests { get => _traceScalixFolderRequests; set => _traceScalixFolderRequests = value; }
}
