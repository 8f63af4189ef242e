using System.Runtime.CompilerServices;

namespace mireza.Migration.Core.Helpers
{
    /// <summary>
    /// Names the method that is running, for status messages ("ImportMailboxRules" ...).
    /// </summary>
    public static class ProcedureInfo
    {
        public static string GetCurrentName([CallerMemberName] string memberName = "")
        {
            return memberName;
        }
    }
}
