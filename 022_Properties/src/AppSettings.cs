using mireza.Common;

/// <summary>
/// Parancsori argumentum feldolgozó GUI-hoz
/// </summary>
public sealed class AppSettings : CommandLineParser
{
    /// <summary>
    /// Gets or sets a value indicating whether [show remote connection tab].
    /// </summary>
    /// <value>
    /// <c>true</c> if [show remote connection tab]; otherwise, <c>false</c>.
    /// </value>
    public bool ShowRemoteConnectionTab { get; set; }
}
