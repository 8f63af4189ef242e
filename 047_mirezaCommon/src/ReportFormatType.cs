/*
 * Report formats with display labels; referencing Pdf raises an Obsolete warning at compile time.
 */
using System;
using System.ComponentModel;

namespace mireza.Common
{
    public enum ReportFormatType
    {
        [Description("Html")]
        Html,
        [Obsolete("No longer supported - maintains backwards compatibility")]
        [Description("Pdf")]
        Pdf
    }
}
