using System.ComponentModel;

/// <summary>
/// Designer component of the status view that records whether its view settings are in effect.
/// </summary>
internal sealed class ViewSettings : Component
{
    private bool enabled;

    public void SetEnabled(bool value)
    {
        enabled = value;
    }

    public bool GetEnabled()
    {
        return enabled;
    }
}
