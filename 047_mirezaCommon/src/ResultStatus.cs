using System.ComponentModel;

namespace mireza.Common
{
    public enum ResultStatus
    {
        [Description("None")] None,
        [Description("Stopped")] Stopped,
        [Description("Success")] Success,
        /// <summary>
        /// Callers that show the Description text see "Warning" for NonFatalErrors, not the member
        /// name.
        /// </summary>
        [Description("Warning")] NonFatalErrors,
        [Description("Failed")] Failed,
    }
}
