using System.Drawing;
using System.Globalization;
using System.Resources;

namespace mireza.Common.UI.Properties
{
    /// <summary>
    /// Generated-style accessor of the image resource "mireza.Common.UI.Properties.Resources".
    /// An image the resource lacks, or a resource missing from the assembly, gives null.
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager =>
            resourceMan ??= new ResourceManager("mireza.Common.UI.Properties.Resources", typeof(Resources).Assembly);

        internal static CultureInfo Culture { get; set; }

        private static object GetObject(string name)
        {
            try
            {
                return ResourceManager.GetObject(name, Culture);
            }
            catch (MissingManifestResourceException)
            {
                return null;
            }
        }

        internal static Bitmap Add => (Bitmap)GetObject("Add");

        internal static Bitmap Delete => (Bitmap)GetObject("Delete");

        internal static Bitmap Download => (Bitmap)GetObject("Download");

        internal static Bitmap GitHub => (Bitmap)GetObject("GitHub");

        internal static Bitmap line_horizontal => (Bitmap)GetObject("line_horizontal");

        internal static Bitmap line_vertical => (Bitmap)GetObject("line_vertical");

        internal static Bitmap pb_target0 => (Bitmap)GetObject("pb_target0");

        internal static Bitmap pb_target1 => (Bitmap)GetObject("pb_target1");

        internal static Bitmap pb_target10 => (Bitmap)GetObject("pb_target10");

        internal static Bitmap pb_target11 => (Bitmap)GetObject("pb_target11");

        internal static Bitmap pb_target12 => (Bitmap)GetObject("pb_target12");

        internal static Bitmap pb_target13 => (Bitmap)GetObject("pb_target13");

        internal static Bitmap pb_target14 => (Bitmap)GetObject("pb_target14");

        internal static Bitmap pb_target15 => (Bitmap)GetObject("pb_target15");

        internal static Bitmap pb_target16 => (Bitmap)GetObject("pb_target16");

        internal static Bitmap pb_target17 => (Bitmap)GetObject("pb_target17");

        internal static Bitmap pb_target18 => (Bitmap)GetObject("pb_target18");

        internal static Bitmap pb_target19 => (Bitmap)GetObject("pb_target19");

        internal static Bitmap pb_target2 => (Bitmap)GetObject("pb_target2");

        internal static Bitmap pb_target20 => (Bitmap)GetObject("pb_target20");

        internal static Bitmap pb_target3 => (Bitmap)GetObject("pb_target3");

        internal static Bitmap pb_target4 => (Bitmap)GetObject("pb_target4");

        internal static Bitmap pb_target5 => (Bitmap)GetObject("pb_target5");

        internal static Bitmap pb_target6 => (Bitmap)GetObject("pb_target6");

        internal static Bitmap pb_target7 => (Bitmap)GetObject("pb_target7");

        internal static Bitmap pb_target8 => (Bitmap)GetObject("pb_target8");

        internal static Bitmap pb_target9 => (Bitmap)GetObject("pb_target9");
    }
}
