/*
 * Determines once, in the static constructor, whether the assembly holding AssemblyMarker allows
 * partially trusted callers, and hands out that cached answer. The result is true only on runtime
 * version 4 or later, when the assembly carries the partial-trust attribute and has no
 * SecurityRulesAttribute with a rule set other than Level2. Any exception gives false.
 */
using System;
using System.Security;

internal static class PartialTrustCheck
{
    private static readonly bool cachedResult;
    static PartialTrustCheck()
    {
        cachedResult = ComputeAllowsPartialTrust();
    }

    private static bool ComputeAllowsPartialTrust()
    {
        try
        {
            if (Environment.Version.Major < 4)
            {
                return false;
            }

            var assembly = typeof(AssemblyMarker).Assembly;
            var hasPartialTrustAttribute = false;

            foreach (var attribute in assembly.GetCustomAttributes(false))
            {
                if (attribute is AllowPartiallyTrustedCallersAttribute)
                {
                    hasPartialTrustAttribute = true;
                }
                else
                {
                    var attributeType = attribute.GetType();
                    // If the Rules property is not found, GetValue on null throws, and the catch
                    // returns false.
                    if (attributeType.Assembly == typeof(SecurityCriticalAttribute).Assembly && "System.Security.SecurityRulesAttribute".Equals(attributeType.FullName, StringComparison.Ordinal) && (SecurityRuleSet)attributeType.GetProperty("Rules").GetValue(attribute, null) != SecurityRuleSet.Level2)
                    {
                        return false;
                    }
                }
            }

            // This is false when the partial-trust attribute is absent, even if every rules
            // attribute is Level2.
            return hasPartialTrustAttribute;
        }
        catch
        {
            return false;
        }
    }
    
    public static bool AllowsPartialTrust()
    {
        return cachedResult;
    }
}
