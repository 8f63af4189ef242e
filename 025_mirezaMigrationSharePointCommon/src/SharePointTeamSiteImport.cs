/*
 * Rebuilds a team site's url for the import target. ValidateTeamSite, which must run before the
 * url properties are read, cleans each segment of the server-relative url of forbidden characters,
 * joins the result onto the given base url and checks it against the base class's length limits.
 * It fills SiteUrl, SubSiteUrl, ParentSiteUrl, BaseUrl and the two length results; CleanString and
 * RemoveDuplicateDots do the character cleaning.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.OneDriveSharePoint;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using NLog;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.SharePoint.Common
{
    public class SharePointTeamSiteImport : SharePointTeamSiteBase, ISharePointTeamSiteImport
    {
        private static readonly NLog.Logger _logger = LogManager.GetLogger("SharePointImport");

        /// <summary>
        /// Backing fields written only by ValidateTeamSite through the private setters.
        /// </summary>
        private bool _isValidTeamSiteLength;

        private string _parentSiteUrl;

        private string _subSiteUrl;

        private int _validTeamSiteLength;

        private string _baseUrl;

        public SharePointTeamSiteImport(string serverRelativeUrl, string teamSiteName,
            UserType? userType = null)
            : base(serverRelativeUrl, teamSiteName, userType)
        {
            // Instances without a user type, or for Planner or Group, are accepted as they are.
            if (!userType.HasValue || userType.Value == UserType.Planner ||
                userType.Value == UserType.Group)
            {
                return;
            }

            if (ServerRelativeUrl == null) throw new ArgumentNullException(nameof(userType));
        }

        public bool IsValidTeamSiteLength
        {
            get { return _isValidTeamSiteLength; }
            private set { _isValidTeamSiteLength = value; }
        }

        public string ParentSiteUrl
        {
            get { return _parentSiteUrl; }
            private set { _parentSiteUrl = value; }
        }

        public string SubSiteUrl
        {
            get { return _subSiteUrl; }
            private set { _subSiteUrl = value; }
        }

        public int ValidTeamSiteLength
        {
            get { return _validTeamSiteLength; }
            private set { _validTeamSiteLength = value; }
        }

        public string BaseUrl
        {
            get { return _baseUrl; }
            private set { _baseUrl = value; }
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        public void ValidateTeamSite(string baseUrl)
        {
            int i;
            string[] parts;

            // ServerRelativeUrl must be non-null, so this cannot run on a Planner or Group
            // instance unless the url was set afterwards.
            string id = ServerRelativeUrl;
            parts = id.Split('/');

            var segments = new List<string>();

            // For a sites or teams url the first segment is kept as is and the site name is
            // cleaned with the stricter site set: "sites/HR+Team" gives "sites/HR-Team".
            if (parts != null && parts.Length > 1 && Type == TeamTypes.TenantSitesTeams)
            {
                segments.Add(parts[0]);
                segments.Add(CleanString(parts[1], SITE_SPECIAL_CHARS));
            }

            if (SubSite)
            {
                // The subsite part is everything after the sites or teams segment and the site
                // name, or the whole url for a tenant-root site; each of its segments is cleaned
                // with the smaller subsite set.
                SubSiteUrl = Type == TeamTypes.TenantSitesTeams
                    ? string.Join("/", id.Split('/').Skip(2))
                    : string.Join("/", id.Split('/'));
                string[] sp = SubSiteUrl.Split('/');
                for (i = 0; i < sp.Length; i++)
                {
                    sp[i] = CleanString(sp[i], SUB_SITE_SPECIAL_CHARS);
                }

                SubSiteUrl = string.Join("/", sp);
                segments.Add(SubSiteUrl);
                // Only the subsite part is measured: "sub-one" is 7 characters, so it is valid and
                // ValidTeamSiteLength is 7 - 255 = -248; a positive value is the excess.
                IsValidTeamSiteLength = SubSiteUrl.Length <= SUB_TEAM_SITE_URL_LENGTH;
                ValidTeamSiteLength = SubSiteUrl.Length - SUB_TEAM_SITE_URL_LENGTH;
            }

            var serverRelativeUrlCleaned = string.Join("/", segments);
            SiteUrl = baseUrl + "/" + serverRelativeUrlCleaned;
            // A top-level site is measured on the full url, strictly under 136: a 140-character
            // url is invalid with an excess of 4, and exactly 136 is invalid with 0.
            if (!SubSite)
            {
                // Verify team validity
                IsValidTeamSiteLength = SiteUrl.Length < TEAM_SITE_URL_MAX_LENGTH;
                ValidTeamSiteLength = ComputeTeamSiteExceedLimit(SiteUrl);
            }

            string cleanString = SharePointPathHelper.GetParentPath(serverRelativeUrlCleaned);
            ParentSiteUrl = baseUrl + "/" + cleanString;

            BaseUrl = SharePointPathHelper.GetBaseUrl(SiteUrl);

            // Checked after all properties are set, so a sites or teams url without a parent path
            // still leaves them filled when the exception is thrown.
            if (Type == TeamTypes.TenantSitesTeams && string.IsNullOrEmpty(cleanString))
            {
                _logger.Debug("Parent site url could not be determined for team site {0}", this);
                throw new SharePointImporterException("Url: parent site url could not be determined");
            }
        }

        /// <summary>
        /// Turns the second of two consecutive dots into '-', then resets the previous character so
        /// a run alternates: "a...b" becomes "a.-.b" and "a....b" becomes "a.-.-b". The length
        /// never changes.
        /// </summary>
        private static string RemoveDuplicateDots(string stringParts)
        {
            char previousChar = ' ';

            // cycle through the entire string
            for (int i = 0; i < stringParts.Length; i++)
            {
                char currentChar = stringParts[i];

                // check for special character and if previous is special or not
                if (currentChar == '.')
                {
                    if ((i > 0 || i < stringParts.Length))
                    {
                        if (previousChar == '.' && currentChar == '.')
                        {
                            // replace extra one
                            int remi = i;
                            stringParts = stringParts.Substring(0, i) + "-" +
                                          stringParts.Substring(remi + 1);

                            currentChar = ' ';
                        }
                    }
                }

                // store the previous character
                previousChar = currentChar;
            }

            return stringParts;
        }

        /// <summary>
        /// Remove special characters
        /// </summary>
        /// <param name="toString"></param>
        /// <param name="specialChars"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        private static string CleanString(string toString, string specialChars)
        {
            string val = toString;
            if (val == null)
                throw new ArgumentNullException(nameof(toString));

            char[] accepted = { '_', ' ', '.' };
            char[] removables = { ' ', '.' };

            char[] specialCharArray = specialChars.ToCharArray();
            // Each special character becomes '-'; a hyphen left between spaces then collapses, so
            // "A # B" becomes "A B".
            Array.ForEach(specialCharArray, c => val = val.Replace(c.ToString(), "-"));

            val = val.TrimEnd()
                     .Replace(" - ", " ");
            // Leading underscores, spaces and dots go, then trailing spaces and dots:
            // "..my#site.." becomes "my-site".
            val = val.TrimStart(accepted);
            val = val.TrimEnd(removables);
            val = RemoveDuplicateDots(val);
            return val;
        }

        /// <summary>
        /// See if team site exceeds limit
        /// </summary>
        /// <param name="toString"></param>
        /// <returns></returns>
        private int ComputeTeamSiteExceedLimit(string toString) => toString.Length - TEAM_SITE_URL_MAX_LENGTH;
    }
}
