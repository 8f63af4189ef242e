using Microsoft.SharePoint.Client;

internal sealed partial class OneDriveCsomClient
{
    /// <summary>The site collection and the web of the context, loaded (ids and addresses) in one round trip.</summary>
    private static (Site site, Web web) GetSiteAndWeb(ClientContext clientContext)
    {
        var site = clientContext.Site;
        var web = clientContext.Web;
        clientContext.Load(site, s => s.Id, s => s.ServerRelativeUrl);
        clientContext.Load(web, w => w.Id, w => w.Url);
        clientContext.ExecuteQuery();
        return (site, web);
    }
}
