/*
 * Version counts whose values equal their numbers, with Description labels; All takes
 * int.MaxValue, above every other member.
 */
using System.ComponentModel;

namespace mireza.Common
{
    public enum DocumentVersions
    {
        [Description("5")]
        Five = 5,
        [Description("10")]
        Ten = 10,
        [Description("15")]
        Fifteen = 15,
        [Description("20")]
        Twenty = 20,
        [Description("25")]
        TwentyFive = 25,
        [Description("All")]
        All = int.MaxValue
    }
}
