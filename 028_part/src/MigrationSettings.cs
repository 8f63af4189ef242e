using System.Collections.Generic;

/// <summary>
/// What one worker upgrade run needs: the installer link, the account that installs it on the
/// machines, and the machines (host names or addresses) to upgrade.
/// </summary>
public sealed class MigrationSettings
{
    public string UserName { get; set; }

    public string Password { get; set; }

    public string InstallUrl { get; set; }

    public List<string> HostNames { get; set; } = new List<string>();
}
