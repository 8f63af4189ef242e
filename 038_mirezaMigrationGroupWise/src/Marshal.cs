namespace mireza.Migration.GroupWise;

/// <summary>
/// The COM release calls of the GroupWise scanner and group export (Marshal.ReleaseComObject /
/// FinalReleaseComObject on GroupWise objects). A real COM object is released through
/// System.Runtime.InteropServices.Marshal; any other object (the GroupWise objects where no COM is
/// available, e.g. under Mono, whose Marshal throws for them) holds nothing to release.
/// </summary>
internal static class Marshal
{
    public static int ReleaseComObject(object o)
    {
        return o != null && System.Runtime.InteropServices.Marshal.IsComObject(o)
            ? System.Runtime.InteropServices.Marshal.ReleaseComObject(o)
            : 0;
    }

    public static int FinalReleaseComObject(object o)
    {
        return o != null && System.Runtime.InteropServices.Marshal.IsComObject(o)
            ? System.Runtime.InteropServices.Marshal.FinalReleaseComObject(o)
            : 0;
    }
}
