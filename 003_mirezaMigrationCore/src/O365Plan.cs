/*
 * Office 365 environment: default, Germany or custom; Default is 0.
 */
using System.ComponentModel;

namespace mireza.Migration.Core
{
    public enum O365Plan
    {
        [Description("Office 365")]
        Default,
        [Description("Office 365 Germany")]
        Germany,
        [Description("Custom")]
        Custom,
    }
}
