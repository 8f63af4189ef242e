/// <summary>
/// Mutable holder for a number, a label and a description, exposed only through paired get and set
/// methods; the fields stay at 0 and null until they are set.
/// </summary>
internal sealed class RecordInfo
{
    private int number;

    private string label;

    private string description;

    public RecordInfo()
    {
    }

    public int GetNumber()
    {
        return number;
    }

    public void SetNumber(int value)
    {
        number = value;
    }

    public string GetLabel()
    {
        return label;
    }

    public void SetLabel(string value)
    {
        label = value;
    }

    public string GetDescription()
    {
        return description;
    }

    public void SetDescription(string value)
    {
        description = value;
    }
}
