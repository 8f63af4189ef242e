/// <summary>
/// The dwFlags of LoadLibraryEx. NativeLibraryRunner passes the default (no flag set): the library
/// is loaded like LoadLibrary does.
/// </summary>
internal sealed partial class NativeLibraryMethods
{
    [System.Flags]
    public enum LoadLibraryFlags : uint
    {
    }
}
