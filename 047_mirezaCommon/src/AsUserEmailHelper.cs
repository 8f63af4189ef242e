using System;

namespace mireza.Common
{
    public static class AsUserEmailHelper
    {

        public static string ImportExportAsEmailAddress(this string importExportName, string importExportDomain, bool isTeamSite = false)
        {
            if (string.IsNullOrWhiteSpace(importExportName))
                throw new ArgumentNullException("importExportName");

            if (string.IsNullOrWhiteSpace(importExportDomain))
                throw new ArgumentNullException("importExportDomain");

            if (StringUtil.IsValidEmail(importExportName))
                return importExportName;

            string newValue = importExportName + "@" + importExportDomain;

            if ((!StringUtil.IsValidEmail(newValue)) && !isTeamSite)
                throw new InvalidEmailException(newValue + " is not a valid email");

            return newValue;
        }
    }
}
