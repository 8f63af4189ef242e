/*
 * Holds a label string and a boolean flag, each exposed through a plain getter and setter with no
 * further logic.
 */
namespace mireza.Migration.Notes;
internal sealed class ExportState
{
    private string label;
    private bool flagged;

    public ExportState()
    {
    }

    public string GetLabel()
    {
        return label;
    }

    public void SetLabel(string value)
    {
        label = value;
    }

    public bool IsFlagged()
    {
        return flagged;
    }

    public void SetFlagged(bool value)
    {
        flagged = value;
    }
}
