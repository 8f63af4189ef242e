using System.Drawing;

/// <summary>
/// The rest of Icons: the images the console's forms read under their resource names (status
/// icons of the worker and upgrade grids, menu and header images). A name missing from the
/// resources gives null, which the grids and picture boxes show as empty.
/// </summary>
internal sealed partial class Icons
{
    internal static Bitmap Primary => GetBitmap("Primary");

    internal static Icon check2 => GetIcon("check2");

    internal static Icon statusOk => GetIcon("statusOk");

    internal static Icon statusError => GetIcon("statusError");

    internal static Bitmap minimize => GetBitmap("minimize");

    internal static Bitmap gear_16 => GetBitmap("gear_16");

    internal static Icon GetPendingIcon() => GetIcon("pending");

    internal static Icon GetInProgressIcon() => GetIcon("inProgress");

    internal static Icon GetOkIcon() => GetIcon("statusOk");

    internal static Icon GetErrorIcon() => GetIcon("statusError");

    internal static Bitmap GetProgressImage() => GetBitmap("working");

    private static Bitmap GetBitmap(string name) => (Bitmap)GetResourceManager().GetObject(name, GetResourceCulture());

    private static Icon GetIcon(string name) => (Icon)GetResourceManager().GetObject(name, GetResourceCulture());
}
