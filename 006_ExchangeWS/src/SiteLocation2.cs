using mireza.Migration.ExchangeWS;
using Independentsoft.Exchange;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Parses a site or OneDrive location and derives cleaned site, sub-site, parent and base URLs,
/// plus length checks against the Teams limits used below.
/// </summary>
internal sealed class SiteLocation2 : SiteLocation
{
    public SiteLocation2(string url, string value, mireza.Migration.Core.UserType? type = null) : base(url, value, type)
    {

        // Validation runs only when a type is given and it is neither Drive nor TeamSite;
        // ServerRelativeUrl must then be set.
        if (type.HasValue && type != mireza.Migration.Core.UserType.Drive && type != mireza.Migration.Core.UserType.TeamSite)
        {
            if (ServerRelativeUrl == null)
            {
                throw new ArgumentNullException("ServerRelativeUrl");
            }

            if (Type == SiteScope.Document)
            {
                //check if import user a valid user
                var users = ServerRelativeUrl.Split(']');
                if (users.Length > 1)
                {
                    UserImportName = users[0].TrimStart('[');
                }

                if (string.IsNullOrEmpty(UserImportName))
                {
                    throw new Exception("The OneDrive input must also contain the user e.g. [user@tenant.example]/Documents/user");
                }
            }
        }
    }

    private static Logger logger = LogManager.GetLogger("OneDriveHelper");

    public bool IsValidTeamSiteLength { get; private set; }
    public string ParentServerRelativeUrl { get; private set; }

    public string ParentSiteUrl
    {
        get; private set;
    }

    public string SubSiteUrl
    {
        get;
        private set;
    }

    public int ValidTeamSiteLength { get; private set; }
    public string BaseUrl { get; private set; }

    public override string ToString()
    {
        // Serializes the public properties to JSON, which is what the debug log before the
        // exception below prints.
        return Newtonsoft.Json.JsonConvert.SerializeObject(this);
    }

    /// <summary>
    /// Call after construction; it fills SiteUrl, SubSiteUrl, ParentSiteUrl, BaseUrl and the length
    /// fields from ServerRelativeUrl and the given hostname.
    /// </summary>
    public void ComputeSiteUrls(string hostname)
    {
        var url = ServerRelativeUrl;

        string[] modifiedUrl = null;
        //skip the user
        if (Type == SiteScope.Document)
        {
            string[] users = url.Split(']');
            if (users.Length > 1)
            {
                // Drops the bracketed user, so "/Documents/user" splits into "", "Documents" and
                // "user".
                url = users[1];
                modifiedUrl = url.Split('/');
            }
        }
        else
        {
            modifiedUrl = url.Split('/');
        }

        var urlResult = new List<string>();

        // For site scope, only the first two segments form the site path, and the second is
        // cleaned, e.g. "sites/My:Site/sub" becomes "sites/My Site".
        if (modifiedUrl.Length > 1 && Type == SiteScope.Site)
        {
            urlResult.Add(modifiedUrl[0]);
            urlResult.Add(CorrectOneDriveEncoding(modifiedUrl[1]));
        }

        if (SubSite)
        {
            if (Type == SiteScope.Site)
            {
                // Site scope skips the two segments already added above; other scopes treat the
                // whole path as the sub-site.
                SubSiteUrl = string.Join("/", url.Split('/').Skip(2));
            }
            else
            {
                SubSiteUrl = string.Join("/", url.Split('/'));
            }

            var subsites = SubSiteUrl.Split('/');


            for (int i = 0; i < subsites.Count(); i++)
            {
                subsites[i] = CorrectOneDriveEncoding(subsites[i]);


            }
            SubSiteUrl = string.Join("/", subsites);
            urlResult.Add(SubSiteUrl);


            IsValidTeamSiteLength = SubSiteUrl.Length <= 255;

            // Amount over the 255-character limit, so it is negative or zero when the sub-site
            // path fits.
            ValidTeamSiteLength = SubSiteUrl.Length - 255;
        }


        var processedResult = string.Join("/", urlResult);

        SiteUrl = hostname + "/" + processedResult;
        //add teams site url limitation validation
        if (!SubSite)
        {
            // Without a sub-site, the limit is on the full URL: at 140 characters this is false
            // and the overshoot is 4.
            IsValidTeamSiteLength = SiteUrl.Length < 136;
            ValidTeamSiteLength = CalculateMaxTeamSiteLength(SiteUrl);
        }

        var parentPath = OneDriveHelper.GetParentPath(processedResult);
        ParentSiteUrl = hostname + "/" + parentPath;
        BaseUrl = OneDriveHelper.GetBaseUrl(SiteUrl);

        // A site-scope URL needs a parent path, so an empty one is logged and rejected.
        if (Type == SiteScope.Site && string.IsNullOrEmpty(parentPath))
        {
            logger.Debug(string.Format("OneDrive Url: {0}", this));
            throw new Exception("ParentSiteUrl is empty, unable to normalize url please contact support.");
        }

    }

    /// <summary>
    /// Replaces the second of two consecutive dots with a space without changing the length:
    /// "a...b" becomes "a. .b", because the reset stops the third dot from pairing.
    /// </summary>
    private static string StripDots(string s)
    {
        char c = ' ';
        for (int i = 0; i < s.Length; i++)
        {
            char curChar = s[i];

            if (curChar == '.')
            {
                if ((i > 0 || i < s.Length))
                {
                    if ((c == '.' && curChar == '.'))
                    {
                        int x = i;

                        s = s.Substring(0, i) + " " + s.Substring(x + 1);
                        curChar = ' '; //let's reset 
                    }

                }

            }

            c = curChar;
        }

        return s;
    }

    // This isn't necessarily how OneDrive processes "bad" characters.  We're just trying to normalize the url.

    private static string CorrectOneDriveEncoding(string s)
    {
        // Each of these characters becomes a space, not an empty string, so neighbouring words
        // stay apart.
        var badChars = "~\"#%&*:<>?/\\{|}";
        var x = new TextCleaner();
        x.Text = s;

        if (x.Text == null)
        {
            // A null input is reported under the caller's parameter name rather than failing
            // inside Replace.
            throw new ArgumentNullException("s");
        }

        Array.ForEach(badChars.ToCharArray(), x.RemoveChar); //scan for bad chars and replace

        // Replace is one pass, so four spaces shrink to two, not one.
        x.Text = x.Text.TrimEnd().Replace("  ", " "); //ends with space(previous double spaces)           

        char[] charsToTrim = { '_', ' ', '.' };
        char[] charsToTrimEnd = { ' ', '.' };
        // Leading underscores are trimmed but trailing ones are kept: "_My:Docs." becomes "My
        // Docs".
        x.Text = x.Text.TrimStart(charsToTrim); //begins with underscore, space or period


        x.Text = x.Text.TrimEnd(charsToTrimEnd); //ends with space or period   

        x.Text = StripDots(x.Text);

        return x.Text;
    }

    private int CalculateMaxTeamSiteLength(string url)
    {
        var x = url.Length - 136;
        return x;
    }

    private sealed class TextCleaner
    {
        public string Text;

        internal void RemoveChar(char c)
        {
            // Replaces every occurrence of the character with a single space.
            Text = Text.Replace(c.ToString(), " ");
        }
    }
}
