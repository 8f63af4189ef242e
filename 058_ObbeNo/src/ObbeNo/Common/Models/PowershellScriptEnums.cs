namespace PoweredBy.Common.Models
{
    // Kinds of the PowerShell scripts stored for a project (kept as numbers in the database).
    // Members are those the code names; stored values are kept whatever their number.

    public enum PowershellScriptType
    {
    }

    public enum PowershellScriptCategory
    {
    }

    public enum PowershellScriptStage
    {
    }

    /// <summary>
    /// Where a script runs; Launch runs it when the migration is launched.
    /// </summary>
    public enum PowershellScriptPlatform
    {
        Launch
    }

    /// <summary>
    /// A page of the portal whose first visit by a user is recorded (kept as a number).
    /// </summary>
    public enum PageType
    {
    }
}
