/// <summary>
/// State flags of ResourceStrings.
/// </summary>
[System.Flags]
internal enum ResourceOptions
{
    Initialized = 1
}
