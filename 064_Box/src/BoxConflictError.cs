/// <summary>
/// Box API error with extra conflict context read by Newtonsoft.Json from the "context_info"
/// member, whose text form adds that context, formatted through a resolved template, after the base
/// error text.
/// </summary>
internal sealed class BoxConflictError : mireza.Migration.Box.BoxError
{
    private mireza.Migration.Box.Models.BoxConflictErrorContextInfo contextInfo;

    public BoxConflictError()
    {
    }

    [Newtonsoft.Json.JsonPropertyAttribute("context_info")]
    public mireza.Migration.Box.Models.BoxConflictErrorContextInfo ContextInfo
    {
        get
        {
            return contextInfo;
        }
        set
        {
            contextInfo = value;
        }
    }

    public override string ToString()
    {
        // With no ContextInfo nothing is appended, so the result equals base.ToString().
        string details = ContextInfo != null ? string.Format(StringResolver.Resolve(-1449159225), ContextInfo) : string.Empty;
        return base.ToString() + details;
    }
}
