using System;
using System.Collections.Generic;
using mireza.Migration.Core;
using Google.GData.Client;
using Google.GData.AccessControl;

namespace mireza.Migration.Google.Sites
{    
    /// <summary>
    /// Sites service registered under the GData service name "jotspot"; feeds it returns are typed
    /// by OnNewFeed.
    /// </summary>
    internal class SitesService : Service
    {
        private Configuration _configuration;

        public SitesService(Configuration configuration,
            string version) : base("jotspot", version)
        {
            _configuration = configuration;
            // Without this handler the base service would create untyped feeds and Query's cast
            // would yield null.
            this.NewFeed +=
                new ServiceEventHandler(this.OnNewFeed);
        }

        /// <summary>
        /// Queries the SitesFeed.  Just a typcasting wrapper for the base
        /// class Query.
        /// </summary>
        /// <param name="query">A FeedQuery to be processed.</param>
        /// <returns>A SitesFeed object.</returns>
        public new SitesFeed Query(FeedQuery query)
        {
            return base.Query(query) as SitesFeed;
        }


        /// <summary>
        /// this is where the actual instances are created in the correct
        /// feed type.
        /// </summary>
        /// <param name="sender">object that fired the event</param>
        /// <param name="args">arguments for this event</param>
        protected void OnNewFeed(object sender, ServiceEventArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            // if it is an acl feed, create an AclFeed
            if (Array.IndexOf(args.Uri.Segments, "acl/") != -1)
            {
                args.Feed = new AclFeed(args.Uri, args.Service);
            }
            else
            {
                args.Feed = new SitesFeed(args.Uri, args.Service);
            }
        }


        /// <summary>
        /// Collects every entry across pages by following "next" links recursively; one stack frame
        /// per page.
        /// </summary>
        protected List<SitesEntry> ReadQuery(SitesFeed feed)
        {
            List<SitesEntry> sites = new List<SitesEntry>();
            foreach (SitesEntry entry in feed.Entries)
            {
                sites.Add(entry);
            }

            // look for next pages
            AtomLink next = feed.Links.FindService(AtomLink.ATOM_REL_NEXT, null);
            if(next!= null)
            {
                string feedUrl = next.HRef.ToString();
                // Every "https" occurrence in the link is replaced, not only the scheme, so the
                // configured scheme applies to later pages.
                feedUrl = feedUrl.Replace("https", _configuration.HttpScheme);
                FeedQuery query = new FeedQuery {Uri = new Uri(feedUrl)};
                // If the next page comes back as an AclFeed, the cast yields null and the
                // recursive read fails.
                SitesFeed nextPage = this.Query(query);
                foreach (SitesEntry entry in this.ReadQuery(nextPage))
                {
                    sites.Add(entry);
                }
            }
            return sites;
        }

        public List<SitesEntry> GetSites(string domain)
        {
            FeedQuery query = new FeedQuery
            {
                Uri = new Uri(String.Format("{0}{1}", "https://sites.google.com/feeds/site/", domain)+"?max-results=1000")
            };
            SitesFeed sitesFeed = this.Query(query);
            return this.ReadQuery(sitesFeed);
        }
    }

}
