using System;

/// <summary>
/// Event data holding a single flag that handlers can read and change through GetFlag and SetFlag.
/// </summary>
internal sealed class BooleanEventArgs : EventArgs
{
    /// <summary>
    /// The flag value.
    /// </summary>
    private bool flag;

    /// <summary>
    /// Initializes a new instance of the <see cref="BooleanEventArgs" /> class.
    /// </summary>
    /// <param name="flag">The initial flag value.</param>
    public BooleanEventArgs(bool flag = false)
    {
        // Uses the setter so that construction and later updates follow one path. The flag
        // defaults to false when no value is given.
        this.SetFlag(flag);
    }

    /// <summary>
    /// Gets the flag.
    /// </summary>
    /// <returns>The flag value.</returns>
    public bool GetFlag()
    {
        return this.flag;
    }

    /// <summary>
    /// Sets the flag.
    /// </summary>
    /// <param name="flag">The new flag value.</param>
    public void SetFlag(bool flag)
    {
        this.flag = flag;
    }
}
