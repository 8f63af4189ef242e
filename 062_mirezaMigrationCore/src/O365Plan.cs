/*
 * Lists service plans numbered 0 to 3 by position, with display text; Default is 0, and inserting
 * a member shifts the members after it.
 */
using System.ComponentModel;

namespace mireza.Migration.Core
{
    public enum O365Plan
    {
        [Description("Office 365")] Default,
        [Description("Office 365 Germany")] Germany,
        [Description("Custom")] Custom,
        [Description("Office 365 operated by 21Vianet (China)")] China21Vianet
    }
}
