/// <summary>
/// Classifies a folder's sharing as private, shared, other or unknown, with fixed numeric values.
/// </summary>
internal enum ShareScope
{
    Private = 0,
    Shared = 1,
    Other = 2,
    Unknown = 3,
}
