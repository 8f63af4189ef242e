using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

// Types ExtendedAuthenticationManager (and 042's test connection) use; their source files were
// missing. Written from the callers.

namespace mireza.Migration.SharePoint.Common.Objects.Enums
{
    /// <summary>Azure AD token-endpoint "error" codes the MFA check reacts to. Compared with the
    /// "error" string of a token error reply, so the members are the wire strings.</summary>
    public static class AADSTSError
    {
        public const string invalid_grant = "invalid_grant";
        public const string interaction_required = "interaction_required";
    }
}

namespace mireza.Migration.SharePoint.Common.Authentication
{
    /// <summary>The token endpoint asked for user interaction (e.g. MFA required by conditional
    /// access) where the tool cannot give it.</summary>
    public class InvalidGrantException : Exception
    {
        public InvalidGrantException() { }
        public InvalidGrantException(string message) : base(message) { }
        public InvalidGrantException(string message, Exception inner) : base(message, inner) { }
    }

    public static class ModernAuthenticationHelper
    {
        /// <summary>Name of the class whose method called this (for log lines).</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCurrentClassName()
        {
            var type = new StackFrame(1, false).GetMethod()?.DeclaringType;
            // Lambdas and iterators live in compiler-generated nested classes: report the outer one.
            while (type != null && type.IsNested && type.Name.StartsWith("<"))
                type = type.DeclaringType;
            return type?.Name ?? string.Empty;
        }
    }
}
