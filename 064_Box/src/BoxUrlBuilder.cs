/// <summary>
/// Static helpers that build Box API paths and URLs from resolved path fragments and an optional
/// id. The Build methods pick an endpoint and pass it to BuildUrl with the caller's query
/// parameters and paging, while the Get methods return bare endpoint paths without a query. No
/// state is kept between calls, and the parameterless constructor holds nothing.
/// </summary>
internal sealed class BoxUrlBuilder
{
    public BoxUrlBuilder()
    {
    }

    public static string BuildFolderUrl(string id, System.Collections.Specialized.NameValueCollection parameters, mireza.Migration.Box.Models.BoxPaging paging)
    {
        return BuildUrl(GetFolderEndpoint(id), parameters, paging);
    }

    public static string BuildFileUrl(string id, System.Collections.Specialized.NameValueCollection parameters, mireza.Migration.Box.Models.BoxPaging paging)
    {
        return BuildUrl(GetFileEndpoint(id), parameters, paging);
    }

    /// <summary>
    /// A null or empty id yields the bare prefix, so the same method gives the collection path or a
    /// single file's path.
    /// </summary>
    public static string GetFileEndpoint(string id)
    {
        return StringResolver.Resolve(-1449159378) + (string.IsNullOrEmpty(id) ? string.Empty : id);
    }

    public static string GetFolderEndpoint(string id)
    {
        return StringResolver.Resolve(-1449159424) + (string.IsNullOrEmpty(id) ? string.Empty : id);
    }

    public static string BuildRootUrl(System.Collections.Specialized.NameValueCollection parameters, mireza.Migration.Box.Models.BoxPaging paging)
    {
        return BuildUrl(GetRootEndpoint(), parameters, paging);
    }

    public static string BuildDefaultUrl(System.Collections.Specialized.NameValueCollection parameters, mireza.Migration.Box.Models.BoxPaging paging)
    {
        return BuildUrl(StringResolver.Resolve(-1449159304), parameters, paging);
    }

    public static string BuildSubItemUrl(string id, System.Collections.Specialized.NameValueCollection parameters, mireza.Migration.Box.Models.BoxPaging paging)
    {
        // Unlike the file and folder endpoints this does not check id, and a null id is
        // concatenated as an empty string.
        return BuildUrl(StringResolver.Resolve(-1449159304) + id + StringResolver.Resolve(-1449159337), parameters, paging);
    }

    public static string GetRootEndpoint()
    {
        return StringResolver.Resolve(-1449159519);
    }

    /// <summary>
    /// The item, child and alternate endpoints each place id between a prefix and a suffix; the
    /// alternate endpoint uses the item prefix with the child suffix.
    /// </summary>
    public static string GetItemEndpoint(string id)
    {
        return StringResolver.Resolve(-1449159525) + id + StringResolver.Resolve(-1449159428);
    }

    public static string BuildCollectionUrl(System.Collections.Specialized.NameValueCollection parameters, mireza.Migration.Box.Models.BoxPaging paging)
    {
        return BuildUrl(StringResolver.Resolve(-1449159473), parameters, paging);
    }

    public static string GetChildEndpoint(string id)
    {
        return StringResolver.Resolve(-1449159648) + id + StringResolver.Resolve(-1449159653);
    }

    public static string GetAlternateEndpoint(string id)
    {
        return StringResolver.Resolve(-1449159525) + id + StringResolver.Resolve(-1449159653);
    }

    /// <summary>
    /// Keys and values are appended exactly as given, with no URL encoding; for example, parameters
    /// {fields=name, limit=10} produce "?fields=name&amp;limit=10" before any paging is added.
    /// </summary>
    private static string BuildUrl(string endpoint, System.Collections.Specialized.NameValueCollection parameters, mireza.Migration.Box.Models.BoxPaging paging)
    {
        System.Text.StringBuilder query = new System.Text.StringBuilder();
        if (parameters != null)
        {
            bool first = true;
            // Enumerating a NameValueCollection yields its keys, and the indexer returns all
            // values stored under one key joined by commas.
            foreach (string key in parameters)
            {
                if (first)
                {
                    query.Append('?');
                    first = false;
                }
                else
                {
                    query.Append('&');
                }
                query.Append(key);
                query.Append('=');
                query.Append(parameters[key]);
            }
            // Paging is handled only inside the non-null parameters branch, so a null collection
            // leaves paging out of the URL entirely.
            if (paging != null)
            {
                // The separator depends on Count because an empty collection emitted no '?', so
                // the paging text must open the query itself.
                query.Append(parameters.Count == 0 ? StringResolver.Resolve(-1449159571) : StringResolver.Resolve(-1449158785));
                // The paging object's own members become query pairs through ToQueryString, with a
                // resolved argument passed to it.
                query.Append(ObjectExtensions.ToQueryString(paging, StringResolver.Resolve(-1449159579)));
            }
        }
        // Endpoint and query are combined by a resolved format template; with no query text the
        // result depends on endpoint alone.
        return string.Format(StringResolver.Resolve(-1449159555), endpoint, query);
    }
}
