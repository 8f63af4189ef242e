/*
 * Builds an email address from a name and a domain, returning the name unchanged when StringUtil
 * already finds a valid address in it.
 */
namespace mireza.Common;

using System;

public class AsUserEmailHelper
{
    public AsUserEmailHelper() { }

    public static string ImportExportAsEmailAddress(string importExportName, string importExportDomain, bool isTeamSite = false)
    {
        // Blank input, not only null, raises ArgumentNullException for either argument.
        if (string.IsNullOrWhiteSpace(importExportName))
        {
            throw new ArgumentNullException(nameof(importExportName));
        }
        if (string.IsNullOrWhiteSpace(importExportDomain))
        {
            throw new ArgumentNullException(nameof(importExportDomain));
        }
        if (StringUtil.ContainsValidEmail(importExportName))
        {
            return importExportName;
        }
        else
        {
            string comb = importExportName + "@" + importExportDomain;
            // An invalid combined address throws unless isTeamSite is set, in which case the
            // combined string is returned anyway.
            if (!StringUtil.ContainsValidEmail(comb))
            {
                if (!isTeamSite)
                {
                    throw new Exception($"{comb} is not a valid email");
                }
            }
            
            return comb;
        }
    }
}
