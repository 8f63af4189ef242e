/*
 * Holds a name and an enabled flag, each reached through a get and set pair; they stay null and
 * false until set.
 */
namespace mireza.Migration.Notes;

internal sealed class MigrationState
{
    private string name;
    private bool enabled;

    public string GetName()
    {
        return name;
    }

    public void SetName(string value)
    {
        name = value;
    }

    public bool GetEnabled()
    {
        return enabled;
    }

    public void SetEnabled(bool value)
    {
        enabled = value;
    }
}
