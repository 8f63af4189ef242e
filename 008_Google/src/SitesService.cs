using mireza.Migration.Core;
using mireza.Migration.Google.Sites;
using Google.GData.AccessControl;
using Google.GData.Client;
using System;
using System.Collections.Generic;

#region GSites Service
/// <summary>
/// Controls the communications with the Google Sites.
/// </summary>
internal sealed class SitesService : Service
{
    #region Fields

    private Configuration _configuration;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// Initialize the service singleton.
    /// </summary>
    /// <param name="configuration">Configuration settings</param>
    /// <param name="applicationName">name of the calling application.</param>
    public SitesService(Configuration configuration, string applicationName)
            : base("local-sites", applicationName)
    {
        _configuration = configuration;

        // Configure service object.
        this.NewFeed += new ServiceEventHandler(HandleNewFeed);
    }

    #endregion Constructors

    #region Public Methods

    /// <summary>
    /// Executes Google.Sites API call.
    /// </summary>
    /// <param name="query">
    /// configured query object.
    /// </param>
    /// <returns>
    /// <c>SitesFeed</c> feed with feed data.
    /// </returns>
    public SitesFeed QuerySitesFeed(FeedQuery query)
    {
        return Query(query) as SitesFeed;
    }

    /// <summary>
    /// Event handler called by GData Service object
    /// to create typed Feed Object from metadata feed
    /// response.
    /// </summary>
    /// <param name="sender">Calling GData Service object</param>
    /// <param name="args">Call back arguments object</param>
    protected void HandleNewFeed(object sender, ServiceEventArgs args)
    {
        if (args == null)
        {
            throw new ArgumentNullException("args");
        }

        // Any URI whose path has a whole "acl" segment gets an ACL feed;
        // all other responses are parsed as sites feeds.
        if (Array.Exists(args.Uri.Segments, s => s.TrimEnd('/') == "acl"))
        {
            args.Feed = new AclFeed(args.Uri, args.Service);
        }
        else
        {
            args.Feed = new SitesFeed(args.Uri, args.Service);
        }
    }

    /// <summary>
    /// Gets the list of sites as result
    /// of the query.
    /// </summary>
    /// <param name="feed">sites feed results.</param>
    /// <returns>
    /// list of sites. Empty feed when not found.
    /// </returns>
    protected List<SitesEntry> CollectEntries(SitesFeed feed)
    {
        var Entries = new List<SitesEntry>();

        // The feed is dereferenced without a null check, and QuerySitesFeed returns null when the
        // response is not a SitesFeed.
        foreach (SitesEntry Item in feed.Entries)
        {
            Entries.Add(Item);
        }

        var nextLink
            = feed.Links.FindService(StringResolver.GetString(1460002927), null);

        if (nextLink != null)
        {
            string FullNextLink = nextLink.HRef.ToString();
            FullNextLink = FullNextLink.Replace(
                StringResolver.GetString(1460002912), _configuration.HttpScheme);

            FeedQuery query = new FeedQuery();
            query.Uri = new Uri(FullNextLink);

            SitesFeed nextFeed = QuerySitesFeed(query);
            // Each further page is collected by recursion and appended, so entries keep the server
            // order, page by page.
            foreach (SitesEntry Item in CollectEntries(nextFeed))
            {
                Entries.Add(Item);
            }
        }

        return Entries;
    }

    /// <summary>
    /// Get a site via GData API.
    /// </summary>
    /// <param name="siteId">site Id to get.</param>
    /// <returns>list of SitesEntry; empty if not found.</returns>
    public List<SitesEntry> GetSiteEntries(string siteId)
    {
        FeedQuery query = new FeedQuery();
        string dstAddress = string.Format(StringResolver.GetString(1459993114), StringResolver.GetString(1459993133), siteId);
        // Requests pages of at most 100 entries starting at the first one; the fixed updated-min
        // lower bound limits which entries the server returns.
        query.Uri = new Uri(dstAddress + "?start-index=1&max-results=100&updated-min=2007-05-02T19:42:13.462Z"
            );
        SitesFeed feed = QuerySitesFeed(query);

        return CollectEntries(feed);
    }
    #endregion Public Methods
}
#endregion GSites Service
