/*
 * Wraps SharePoint client object model calls used during migration: creating and updating lists,
 * reading the lists of a site's root web, checking access, reading a web's title, creating
 * folders, downloading files into a processed stream and resolving logins to user ids. Each public
 * method opens its own authenticated ClientContext for the given url, queues its requests, sends
 * them with ExecuteQuery and disposes the context on exit. On any exception the catch block first
 * passes it to HandleServerException, which may throw at once and so skip any further attempt.
 * Otherwise the method calls itself again with a raised counter until RetryCount is reached, and
 * then throws the result of CreateMigrationException; HandleWebException runs between attempts
 * only for WebException failures.
 */
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Utilities;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.OneDriveSharePoint;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint;
using mireza.Migration.SharePoint.Common;
using UserType = mireza.Migration.Core.UserType;
using PrincipalType = Microsoft.SharePoint.Client.Utilities.PrincipalType;

internal sealed partial class OneDriveCsomClient : SharePointRequestBase, IOneDriveCsom
{
    /// <summary>
    /// Creates the list on the context's web, then reads it back by title so the returned model
    /// carries server-assigned values, with site and root web ids from GetSiteWebs. With RetryCount
    /// 3 and numberOfTry starting at 0, calls run with counters 0, 1, 2 and 3, four attempts in
    /// total, before CreateMigrationException is thrown.
    /// </summary>
    public InternalSharePointList CreateSharePointList(string url, string title, bool hidden, int templateType,
        bool includeDetails, bool includeFieldDetails, int numberOfTry = 0)
    {
        ThrowIf.Argument.IsEmpty(url, StringTable.GetString(-1728308166));
        ThrowIf.Argument.IsEmpty(title, StringTable.GetString(-1728299131));
        ThrowIf.Argument.IsNull(hidden, StringTable.GetString(-1728299996));
        ThrowIf.Argument.IsNull(templateType, StringTable.GetString(-1728299563));

        try
        {
            using (var context = GetAuthenticatedContext(url))
            {
                //Get root site for updating metadata
                var (site, root) = GetSiteWebs(context);

                //create list
                var listCreationInformation = new ListCreationInformation
                {
                    Title = title,
                    TemplateType = templateType
                };
                context.Web.Lists.Add(listCreationInformation);
                // The Add must be committed before GetByTitle, because the lookup by title can
                // only find the list once it exists on the server.
                context.ExecuteQuery();

                var targetList = context.Web.Lists.GetByTitle(title);
                // Hidden is changed through a queued Update, which goes to the server with the
                // Load below in the same ExecuteQuery rather than in a round trip of its own.
                if (hidden)
                {
                    targetList.Hidden = true;
                    targetList.Update();
                }

                context.Load(targetList, CsomExpressionHelper.CreateListLoadExpressions());
                context.ExecuteQuery();

                return targetList.BuildInternalSharePointList(includeDetails, includeFieldDetails, site.Id, root.Id);
            }
        }
        catch (Exception e)
        {
            HandleServerException(e);

            if (numberOfTry < configurationResolver.RetryCount)
            {
                numberOfTry++;
                if (e is WebException we)
                    HandleWebException(url, numberOfTry, we);
                return CreateSharePointList(url, title, hidden, templateType, includeDetails, includeFieldDetails,
                    numberOfTry);
            }

            throw CreateMigrationException(e);
        }
    }

    /// <summary>
    /// Renames the list found by listId in the root web to list.Name and writes each entry of
    /// properties into its root folder's property bag, replacing values for keys that already
    /// exist. The rename, the property writes and the load all reach the server in the single
    /// ExecuteQuery below.
    /// </summary>
    public InternalSharePointList UpdateListProperties(string url, SharePointDocumentLibrary list,
        Guid listId, int templateType, Dictionary<string, string> properties,
        bool includeDetails, bool includeFieldDetails)
    {
        ThrowIf.Argument.IsEmpty(url, StringTable.GetString(-1728308166));
        ThrowIf.Argument.IsNull(list, StringTable.GetString(-1728299578));
        ThrowIf.Argument.IsNull(listId, StringTable.GetString(-1728278754));

        try
        {
            // The log shows list.Id, while the list that is changed is the one given by listId.
            logger2.Debug(StringTable.GetString(-1728299539), list.Name, list.Id);

            using (var context = GetAuthenticatedContext(url))
            {
                //Get root site for updating metadata
                var (site, root) = GetSiteWebs(context);

                List sharePointListOriginalData = root.Lists.GetById(listId);

                if (sharePointListOriginalData == null)
                    throw new Exception(StringTable.GetString(-1728299694));

                sharePointListOriginalData.Title = list.Name;
                var propertyValues = sharePointListOriginalData.RootFolder.Properties;
                // RootFolder.Update is queued once per property and nothing is sent until
                // ExecuteQuery, so an empty dictionary leaves the root folder untouched and only
                // the title change is saved.
                foreach (var property in properties)
                {
                    propertyValues[property.Key] = property.Value;
                    logger2.Debug(StringTable.GetString(-1728299670), property.Key, property.Value);
                    sharePointListOriginalData.RootFolder.Update();
                }

                sharePointListOriginalData.Update();

                context.Load(sharePointListOriginalData, CsomExpressionHelper.CreateListLoadExpressions());
                context.ExecuteQuery();

                return sharePointListOriginalData.BuildInternalSharePointList(includeDetails, includeFieldDetails, site.Id, root.Id);
            }
        }
        catch (Exception e)
        {
            HandleServerException(e);

            if (templateType < configurationResolver.RetryCount)
            {
                templateType++;
                if (e is WebException we)
                    HandleWebException(url, templateType, we);
                return UpdateListProperties(url, list, listId, templateType, properties, includeDetails,
                    includeFieldDetails);
            }

            throw CreateMigrationException(e);
        }
    }

    /// <summary>
    /// Returns one InternalSharePointList per list in the root web returned by GetSiteWebs, in the
    /// order the collection holds them. The load expressions decide which list fields are filled,
    /// and the mapping runs only after ExecuteQuery so it reads loaded values. A web with no lists
    /// yields an empty result.
    /// </summary>
    public List<InternalSharePointList> ReadListProperties(string url,
        bool includeDetails, bool includeFieldDetails,
        int numberOfTry = 0)
    {
        ThrowIf.Argument.IsEmpty(url, StringTable.GetString(-1728308166));

        try
        {
            using (ClientContext context = GetAuthenticatedContext(url))
            {
                var (site, root) = GetSiteWebs(context); //Get root site for updating metadata

                var sharePointListsDetails = root.Lists; //Get pointer to url shl lists

                //Load list info
                context.Load(sharePointListsDetails, CsomExpressionHelper.CreateListCollectionLoadExpressions());
                context.ExecuteQuery();

                //Evaluate
                return sharePointListsDetails.Select(b =>
                        SharePointHelper.BuildInternalSharePointList(b, includeDetails, includeFieldDetails, site.Id,
                            root.Id))
                    .ToList();
            }
        }
        catch (Exception e)
        {
            //Log Exception Information
            HandleServerException(e);

            //Check if there are remaining retries
            if (numberOfTry < configurationResolver.RetryCount)
            {
                numberOfTry++;
                if (e is WebException we)
                    HandleWebException(url, numberOfTry, we);
                //Retry function
                return ReadListProperties(url, includeDetails, includeFieldDetails, numberOfTry);
            }

            //If errors continue to occur, throw error
            throw CreateMigrationException(e);
        }
    }


    /// <summary>
    /// Probes access by loading only the site Id. While retries remain, a WebException carrying a
    /// 401 or 403 response returns false without another attempt; once the counter has reached
    /// RetryCount the same error goes to CreateMigrationException instead, so with RetryCount 0 a
    /// 401 throws rather than returning false. A WebException without a response is retried without
    /// calling HandleWebException.
    /// </summary>
    public bool IsAuthorised(string url, int numberOfTry = 0)
    {
        ThrowIf.Argument.IsEmpty(url, StringTable.GetString(-1728308166));
        try
        {
            using (var context = GetAuthenticatedContext(url))
            {
                var site = context.Site;
                context.Load(site, s => s.Id);
                context.ExecuteQuery();
            }
        }
        catch (Exception e)
        {
            HandleServerException(e);
            if (numberOfTry < configurationResolver.RetryCount)
            {
                numberOfTry++;
                if (e is WebException we && we.Response != null)
                {
                    var statusCode = ((HttpWebResponse)we.Response).StatusCode;
                    if (statusCode == HttpStatusCode.Unauthorized || statusCode == HttpStatusCode.Forbidden)
                        return false;
                    else
                        HandleWebException(url, numberOfTry, we);
                }

                return IsAuthorised(url, numberOfTry);
            }

            throw CreateMigrationException(e);
        }

        // Reached only when this attempt's ExecuteQuery succeeded; a successful retry returns
        // through the recursive call instead.
        return true;
    }

    public WebCsom GetSiteDetails(string url, int numberOfTry = 0)
    {
        ThrowIf.Argument.IsEmpty(url, StringTable.GetString(-1728308166));
        try
        {
            using (var ctx = GetAuthenticatedContext(url))
            {
                //Get web properties at path
                var web = ctx.Web; //Get Web Object
                // Loads the web's default scalar properties, though only Title is copied into the
                // result.
                web.Context.Load(web); //Allow property fetch
                web.Context.ExecuteQuery(); //Execute Loading
                return new WebCsom
                {
                    Title = web.Title
                };
            }
        }
        catch (Exception e)
        {
            HandleServerException(e);
            if (numberOfTry < configurationResolver.RetryCount)
            {
                numberOfTry++;
                if (e is WebException we)
                    HandleWebException(url, numberOfTry, we);
                return GetSiteDetails(url, numberOfTry);
            }

            throw CreateMigrationException(e);
        }
    }

    /// <summary>
    /// Creates the folder at path inside its parent folder, the parent being found through
    /// SharePointPathHelper.GetParentPath. The optional document, encoding and name format are
    /// applied to the new folder's list item by SetListItemFields before the load, so the field
    /// changes and the creation are sent in the same ExecuteQuery.
    /// </summary>
    public FolderCsom CreateFolder(string url, string path, InternalDocument document = null,
        string targetEncoding = null, string targetNameFormat = null, int numberOfTry = 0)
    {
        ThrowIf.Argument.IsEmpty(url, StringTable.GetString(-1728308166));
        ThrowIf.Argument.IsEmpty(url, StringTable.GetString(-1728299744));

        try
        {
            using (ClientContext context = GetAuthenticatedContext(url))
            {
                Microsoft.SharePoint.Client.Web web = context.Web;
                // Both paths are built with FromDecodedUrl, so path is expected in decoded form,
                // without percent escapes.
                var parentResourcePath = ResourcePath.FromDecodedUrl(SharePointPathHelper.GetParentPath(path));
                Folder folder = web.GetFolderByServerRelativePath(parentResourcePath);
                var resourcePath = ResourcePath.FromDecodedUrl(path);
                var parameters = new FolderCollectionAddParameters
                {
                    Overwrite = true
                };
                Folder newFolder = folder.Folders.AddUsingPath(resourcePath, parameters);
                SetListItemFields(document, targetEncoding, targetNameFormat,
                    newFolder.ListItemAllFields);
                //Attempt to load required properties
                context.Load(newFolder,
                    (n) => n.UniqueId, //Unique GUID for the newly created item
                    (n) => n.ServerRelativeUrl,
                    (n) => n.ListItemAllFields.Id, // Id of SharePoint
                    (n) => n.ListItemAllFields[StringTable.GetString(-1728262039)], //Legacy Lookup Id
                    (n) => n.ServerRelativePath,
                    (n) => n.ParentFolder.UniqueId); //Get Unique Id Parent

                context.ExecuteQuery(); //Execute Query Action

                // Id is the numeric list item id, while UniqueId and ParentFolderUniqueId are
                // GUIDs; all of them were requested in the Load above, and reading a property not
                // requested there would throw.
                return new FolderCsom
                {
                    Id = newFolder.ListItemAllFields.Id,
                    ServerRelativeUrl = newFolder.ServerRelativeUrl,
                    DecodedUrl = newFolder.ServerRelativePath.DecodedUrl,
                    UniqueId = newFolder.UniqueId,
                    ParentFolderUniqueId = newFolder.ParentFolder.UniqueId
                }; //return id and unique id.
            }
        }

        catch (Exception e)
        {
            HandleServerException(e);

            if (numberOfTry < configurationResolver.RetryCount)
            {
                numberOfTry++;
                if (e is WebException we)
                    HandleWebException(url, numberOfTry, we);

                return CreateFolder(url, path, document, targetEncoding, targetNameFormat, numberOfTry);
            }

            throw CreateMigrationException(e);
        }
    }

    /// <summary>
    /// Finds the file by server-relative path on premises or by GUID online, opens its binary
    /// stream and passes it through webRequestHelper.GetEncryptedHashStream with encodingKey.
    /// userType is only carried along into retries.
    /// </summary>
    public Stream DownloadFileFromSharePoint(string url, InternalDocument doc, UserType userType,
        string encodingKey, int numberOfTry = 0)
    {
        ThrowIf.Argument.IsEmpty(url, StringTable.GetString(-1728308166));
        ThrowIf.Argument.IsNull(doc, StringTable.GetString(-1728262830));

        SharePointHelper.LogStreamFlow(logger2, doc.Id, StringTable.GetString(-1728302394));
        Stream fileStream = null;
        try
        {
            using (ClientContext context = GetAuthenticatedContext(url))
            {
                Microsoft.SharePoint.Client.File file;

                if (configurationResolver.IsSharePointOnPremise) //Handle On-prem URL File Download
                {
                    var uri = new Uri(doc.StreamLocation);
                    // FromDecodedUrl expects a decoded path, so the percent escapes in the stream
                    // location are removed first. Any query string is left out of the path.
                    var resourcePath = ResourcePath.FromDecodedUrl(Uri.UnescapeDataString(uri.AbsolutePath));
                    file = context.Web.GetFileByServerRelativePath(resourcePath);
                }
                else
                {
                    Guid id;
                    // In deprovisioning mode the GUID is read from CloudStorageOriginalLocation,
                    // otherwise from OriginalLocation. A value that is not a GUID throws
                    // SharePointMigrationException inside the try, so the catch below retries it
                    // like any other error.
                    if (configurationResolver.Configuration.IsDeprovisioningMode)
                    {
                        if (!Guid.TryParse(doc.CloudStorageOriginalLocation, out id))
                            throw new SharePointMigrationException(
                                StringTable.GetString(-1728302439) + doc.CloudStorageOriginalLocation);
                    }
                    else
                    {
                        if (!Guid.TryParse(doc.OriginalLocation, out id))
                            throw new SharePointMigrationException(
                                StringTable.GetString(-1728302429) + doc.OriginalLocation);
                    }

                    file = context.Web.GetFileById(id);
                }

                context.Load(file);
                // The file metadata is fetched here, ahead of opening the stream.
                if (context.HasPendingRequest)
                    context.ExecuteQuery();

                var streamResult = file.OpenBinaryStream();
                // streamResult.Value is filled only by this second ExecuteQuery.
                context.ExecuteQuery();

                // The server stream is disposed when this block ends, so the caller receives only
                // fileStream, the stream GetEncryptedHashStream returned.
                using (Stream stream = streamResult.Value)
                {
                    fileStream = webRequestHelper.GetEncryptedHashStream(doc, stream, encodingKey, false);
                } //Force close to finalise Stream result.

                return fileStream; //Return stream to uploader
            }
        }
        catch (Exception e)
        {
            // Disposes a stream already produced on this attempt before a retry builds a new one
            // or the error is rethrown.
            fileStream?.Dispose();
            HandleServerException(e);
            if (numberOfTry < configurationResolver.RetryCount)
            {
                numberOfTry++;
                if (e is WebException we)
                    HandleWebException(url, numberOfTry, we);
                return DownloadFileFromSharePoint(url, doc, userType, encodingKey, numberOfTry);
            }

            throw CreateMigrationException(e);
        }
    }

    /// <summary>
    /// Logs ServerException details and then either throws or returns; any other exception type
    /// returns at once. A throw from here escapes the caller's catch block, so those errors skip
    /// both the retry and CreateMigrationException. The invalid-argument and missing-list codes
    /// become SharePointExporterException, while the not-installed code and three matched type
    /// names rethrow the same exception object. One exact message becomes DecodingException, and
    /// everything else is logged a second time and returns so the caller can retry.
    /// </summary>
    private void HandleServerException(Exception exception)
    {
        if (!(exception is ServerException spException))
            return;
        logger2.Warn(exception, StringTable.GetString(-1728302478), spException.Message, spException.ServerErrorCode,
            spException.ServerErrorDetails, spException.ServerErrorTraceCorrelationId,
            spException.ServerErrorTypeName, spException.ServerErrorValue, spException.ServerStackTrace);
        switch (spException.ServerErrorCode)
        {
            case -2147024809: //Argument is invalid value
                throw new SharePointExporterException(StringTable.GetString(-1728302171) + spException.Message);
            case -2130575322: //List Not found
                throw new SharePointExporterException(StringTable.GetString(-1728302266) + spException.Message);
            case -2130575284: //List Not installed
                throw spException;
        }

        // With no type name, the type-name and message checks below are skipped and nothing more
        // is logged.
        if (string.IsNullOrEmpty(spException.ServerErrorTypeName))
            return;
        var errorTypeName = spException.ServerErrorTypeName;
        if (errorTypeName == StringTable.GetString(-1728302309))
            throw spException;
        if (errorTypeName == StringTable.GetString(-1728302288))
            throw spException;
        if (errorTypeName == StringTable.GetString(-1728302909))
            throw spException;

        // Compared with Equals, so the message must match exactly, including case.
        if (spException.Message.Equals(StringTable.GetString(-1728302964)))
            throw new DecodingException(StringTable.GetString(-1728303026));
        //Log any other errors
        logger2.Warn(exception, StringTable.GetString(-1728303086), spException.Message, spException.ServerErrorCode,
            spException.ServerErrorDetails, spException.ServerErrorTraceCorrelationId,
            spException.ServerErrorTypeName, spException.ServerErrorValue, spException.ServerStackTrace);
    }

    /// <summary>
    /// Returns the site user id for login, first through ResolvePrincipal over all principal types
    /// and sources. When that gives no value or a PrincipalId of -1, it falls back to
    /// Web.EnsureUser, whose Id is read back after the Load. Returns 0 if either result object is
    /// null.
    /// </summary>
    public int EnsureUser(string url, string login, int numberTry = 0)
    {
        ThrowIf.Argument.IsEmpty(url, StringTable.GetString(-1728308166));
        try
        {
            using (ClientContext context = GetAuthenticatedContext(url))
            {
                ClientResult<PrincipalInfo> clientResult = Utility.ResolvePrincipal(context, context.Web, login,
                    PrincipalType.All,
                    PrincipalSource.All,
                    null,
                    false);

                context.ExecuteQuery();

                if (clientResult == null)
                    return 0;

                if (clientResult.Value != null && clientResult.Value.PrincipalId != -1)
                    return clientResult.Value.PrincipalId;

                var ensureUser = context.Web.EnsureUser(login);
                if (ensureUser == null)
                    return 0;

                context.Load(ensureUser);
                context.ExecuteQuery();
                return ensureUser.Id;
            }
        }
        catch (Exception e)
        {
            HandleServerException(e);
            if (numberTry < configurationResolver.RetryCount)
            {
                numberTry++;
                // Forbidden is passed to HandleWebException as an extra status code for this call
                // only.
                if (e is WebException we)
                    HandleWebException(url, numberTry, we, null, new List<HttpStatusCode>
                    {
                        HttpStatusCode.Forbidden
                    });
                return EnsureUser(url, login, numberTry);
            }

            throw CreateMigrationException(e);
        }
    }
}
