using mireza.Migration.Core;

/// <summary>
/// Holds a configuration together with its label and enabled state.
/// </summary>
internal sealed class ConfigurationHolder
{
  /// <summary>
  /// Every field starts null or false until its setter runs, so the getters return null or false
  /// for a holder that was never set up.
  /// </summary>
  private Configuration _configuration;

  private string _label;

  private bool _enabled;

  public Configuration GetConfiguration() => _configuration;

  public void SetConfiguration(Configuration value) => _configuration = value;

  public string GetLabel() => _label;

  public void SetLabel(string value) => _label = value;

  public bool IsEnabled() => _enabled;

  public void SetEnabled(bool value) => _enabled = value;
}
