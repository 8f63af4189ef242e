/*
 * Wraps SharePoint CSOM calls that prepare and feed migration work. The calls gather site, web,
 * list and root-folder identifiers into a migration API configuration, bulk add or update list
 * items, read list items page by page, start an asynchronous read job, and provision a migration
 * queue. Each method opens a ClientContext from the caller's access token, queues requests, and
 * sends them with ExecuteQuery. Every method handles failure the same way: it passes the exception
 * to HandleServerException and calls itself again with an incremented retryCount while that count
 * is below configurationResolver.RetryCount. A WebException also goes through HandleWebException
 * before the retry, and once retries run out the exception is wrapped by CreateMigrationException.
 */
using Microsoft.Graph;
using Microsoft.SharePoint.Client;
using Microsoft.Online.SharePoint.TenantAdministration;
using Microsoft.SharePoint.Client.UserProfiles;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint;
using mireza.Migration.SharePoint.MigrationApi;
using File = Microsoft.SharePoint.Client.File;
using System.Security.Cryptography;
using mireza.Migration.Core.OneDriveSharePoint.Csom;
using System.Text;
using mireza.Migration.Core.OneDriveSharePoint;
using PoweredBy.Localization;
using mireza.Migration.SharePoint.Common;

internal sealed partial class OneDriveCsomClient : SharePointRequestBase, IOneDriveCsom
{
    /// <summary>
    /// Gets the migration API configuration of the given list
    /// </summary>
    /// <param name="accessToken">The access token.</param>
    /// <param name="listId">List title</param>
    /// <param name="retryCount">Retry count</param>
    /// <returns>IMigrationApiConfiguration.</returns>
    public IMigrationApiConfiguration GetMigrationApiConfiguration(string accessToken, string listId, int retryCount = 0)
    {
        // Both checks run before the try block, so an empty token or list name throws at once and
        // is never retried.
        ThrowIf.Argument.IsEmpty(accessToken, nameof(accessToken));
        ThrowIf.Argument.IsEmpty(listId, nameof(listId));

        try
        {
            IMigrationApiConfiguration cfg = new MigrationApiConfiguration(accessToken);
            using (var context = this.GetAuthenticatedContext(accessToken))
            {
                // The list is found by title, whatever the parameter name says. The first round
                // trip loads RootFolder so that the second batch can ask for properties of that
                // folder.
                var list = context.Web.Lists.GetByTitle(listId);
                context.Load(list, l => l.RootFolder);
                context.ExecuteQuery();

                var rootFolder = list.RootFolder;

                // All five loads go to the server in one ExecuteQuery round trip, including the
                // root folder's parent folder id.
                context.Load(context.Site, s => s.Id);
                context.Load(context.Web, w => w.Id);
                context.Load(list, l => l.Id);
                context.Load(rootFolder, f => f.UniqueId);
                context.Load(rootFolder, f => f.ParentFolder.UniqueId);
                context.ExecuteQuery();

                // ListUrl is ParentSite followed by the server-relative path. The null-conditional
                // operators mean a missing path leaves ListUrl as ParentSite alone and the next
                // two values null. For "/sites/a/Documents", the last segment is "Documents".
                cfg.ListUrl = $"{cfg.ParentSite}{list.RootFolder?.ServerRelativeUrl}";
                cfg.ListServerRelativePath = list.RootFolder?.ServerRelativeUrl;
                cfg.ListServerRelativePathLastSegment = list.RootFolder?.ServerRelativeUrl?.Split('/').Last();
                cfg.ListId = list.Id;
                cfg.WebId = context.Web.Id;
                cfg.RootFolderId = rootFolder.UniqueId;
                cfg.RootFolderParentId = rootFolder.ParentFolder.UniqueId;
                cfg.SiteId = context.Site.Id;

            }
            return cfg;
        }
        catch (Exception exc)
        {
            // Worked example with RetryCount 3: attempts run with retryCount 0, 1, 2 and 3. The
            // fourth failure finds 3 < 3 false and throws, so there are four attempts in all.
            HandleServerException(exc);
            if (retryCount < this.configurationResolver.RetryCount)
            {
                retryCount++;
                // Only a WebException gets extra handling. It is handled with the already
                // incremented count, and any other exception retries straight away.
                if (exc is System.Net.WebException we)
                {
                    this.HandleWebException(accessToken, retryCount, we, null, null, null);
                }

                return this.GetMigrationApiConfiguration(accessToken, listId, retryCount);
            }

            throw this.CreateMigrationException(exc);
        }
    }

    /// <summary>
    /// Bulks the insert.
    /// </summary>
    /// <param name="sessionAccessToken">The session access token.</param>
    /// <param name="createOrUpdateListId">The list id.</param>
    /// <param name="bulkValues">A collection of Fieldname and Values per item</param>
    /// <param name="overwrite">Update an existing item with the same ID</param>
    /// <param name="retryCount">Retry count</param>
    public void BulkInsertListItems(string sessionAccessToken, Guid createOrUpdateListId, List<List<KeyValuePair<string, string>>> bulkValues, bool overwrite = false, int retryCount = 0)
    {
        ThrowIf.Argument.IsEmpty(sessionAccessToken, nameof(sessionAccessToken));
        ThrowIf.Argument.IsEmpty(createOrUpdateListId, nameof(createOrUpdateListId));

        // committed is declared outside the try so that the outer catch can read it. It counts the
        // leading items whose requests have reached the server, and the retry skips that many.
        int committed = 0;
        try
        {
            logger2.Trace("Bulk Insert Items to Target List (id) {0}", createOrUpdateListId);

            using (ClientContext context = this.GetAuthenticatedContext(sessionAccessToken))
            {
                // load Target List
                List targetList = context.Web.Lists.GetById(createOrUpdateListId);

                if (targetList == null)
                {
                    throw new Exception("List must be must be pre-created before importing documents via OneDrive / SharePoint Migration API");
                }
                else
                {
                    logger2.Trace("Found List by Id {0}, RootFolder {1}", createOrUpdateListId);
                }

                // start adding bulk items to list
                int queued = 0;
                // If bulkValues is empty, the loop body never runs, and only the final
                // ExecuteQuery after the loop is sent.
                foreach (var importItem in bulkValues)
                {
                    // The previous item's requests, an update included, are sent before this
                    // item's lookup, so a failure leaves only the items not yet committed.
                    context.ExecuteQuery();
                    // Trace: at the start of item 3 (0-based), the ExecuteQuery sends item 2's
                    // requests. If it fails, committed is still 2 from the previous pass, so the
                    // retry resumes at item 2. If the final ExecuteQuery after the loop fails,
                    // committed is n-1, so only the last item is replayed.
                    committed = queued;
                    queued++;
                    // Errors caught here are only those raised while queuing requests on the
                    // client; server-side failures for an item surface at the ExecuteQuery that
                    // follows it.
                    try
                    {
                        if (overwrite)
                        {
                            // we first check if the item already exists
                            // query list item by metadata current item
                            string currentItemId = importItem.FirstOrDefault(i => string.Equals(i.Key, "ID", StringComparison.InvariantCultureIgnoreCase)).Value;

                            if (!string.IsNullOrEmpty(currentItemId))
                            {
                                // an existing item, get item
                                ListItem targetItem = targetList.GetItemById(currentItemId);
                                context.Load(targetItem, t => t.Id);
                                try
                                {
                                    // This separate round trip only checks whether the item
                                    // exists. A ServerException marks the item as missing, so a
                                    // new item is added in its place. Any other exception reaches
                                    // the catch below, and the item is skipped.
                                    context.ExecuteQuery();
                                }
                                catch (ServerException)
                                {
                                    targetItem = null;
                                }

                                if (targetItem != null)
                                {
                                    // Every field except ID is written by key. ID is used only for
                                    // the lookup and is never assigned.
                                    foreach (var i in importItem)
                                    {
                                        if (!string.Equals(i.Key, "ID", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            targetItem[i.Key] = i.Value;
                                        }
                                    }

                                    // The queued update is sent by the next item's ExecuteQuery,
                                    // or by the final one after the loop. The continue below skips
                                    // the add path.
                                    targetItem.Update();

                                    // continue with next list item
                                    continue;
                                }
                            }


                        }

                        // Not overwrite or not found
                        // get item create info
                        ListItemCreationInformation itemInfo = new ListItemCreationInformation();

                        // add Item
                        ListItem item = targetList.AddItem(itemInfo);

                        // add list item meta data
                        foreach (var i in importItem)
                        {
                            // ID is not copied onto new items, so a new item's ID comes from the
                            // list rather than from the input.
                            if (!string.Equals(i.Key, "ID", StringComparison.InvariantCultureIgnoreCase))
                            {
                                item[i.Key] = i.Value;
                            }
                        }

                        item.Update();
                    }
                    catch (Exception exc)
                    {
                        // The failure is logged and the loop goes on. The item is dropped from
                        // this call and is not part of any retry, since committed still advances
                        // past it.
                        logger2.Error(exc, "Error during adding list items in List {0}", createOrUpdateListId);
                    }
                }

                // finally execute query
                context.ExecuteQuery();
            }
        }
        catch (Exception exc)
        {
            // The outer retry covers failures of ExecuteQuery calls. These include the final one
            // after the loop, whose failure replays only the last item.
            HandleServerException(exc);
            if (retryCount < this.configurationResolver.RetryCount)
            {
                retryCount++;
                if (exc is System.Net.WebException we)
                {
                    this.HandleWebException(sessionAccessToken, retryCount, we, null, null, null);
                }

                // A retry replays the items not yet committed with the same overwrite flag and the
                // incremented count, then returns so the exception is not rethrown.
                this.BulkInsertListItems(sessionAccessToken, createOrUpdateListId, bulkValues.Skip(committed).ToList(), overwrite, retryCount);
                return;
            }

            throw this.CreateMigrationException(exc);
        }
    }

    /// <summary>
    /// Reads the items of the given list using CSOM
    /// </summary>
    /// <param name="sessionAccessToken">The session access token.</param>
    /// <param name="readListId">The list id.</param>
    /// <param name="listItemFieldsToRead">The fields to read.</param>
    /// <param name="listItemFieldCaml">The field used in the query.</param>
    /// <param name="retryCount">Retry count</param>
    /// <returns></returns>
    public List<mireza.Migration.Core.CustomListItem> ReadListItems(string sessionAccessToken, Guid readListId,
        List<string> listItemFieldsToRead, string listItemFieldCaml = "ID",
        int retryCount = 0)
    {
        // Only the token and the list id are checked. A null listItemFieldsToRead would fail
        // inside the try and be retried.
        ThrowIf.Argument.IsEmpty(sessionAccessToken, nameof(sessionAccessToken));
        ThrowIf.Argument.IsEmpty(readListId, nameof(readListId));

        try
        {
            logger2.Trace("Reading Items from {0} List (id) {1}", readListId);

            using (ClientContext context = this.GetAuthenticatedContext(sessionAccessToken))
            {
                // load Target List
                List targetList = context.Web.Lists.GetById(readListId);

                if (targetList == null)
                {
                    throw new Exception("List must be must be pre-created before importing documents via OneDrive / SharePoint Migration API");
                }
                else
                {
                    logger2.Trace("Found List by Id {0}, RootFolder {1}", readListId);
                }

                var pageSize = 5000;
                // The listItemFieldCaml column fills the first slot of the view template, the
                // joined requested fields fill the second, and pageSize fills the third.
                var camlCol = string.Format(caml.Column, listItemFieldCaml);
                var camlFields = new StringBuilder();

                // Each requested field is wrapped in the same column template and appended. An
                // empty list gives an empty field string.
                foreach (var @field in listItemFieldsToRead)
                {
                    var fieldString = string.Format(caml.Column, field);
                    camlFields.Append(fieldString);
                }

                // add page size along with field to read: Id
                CamlQuery query = new CamlQuery();
                query.ViewXml = string.Format(caml.ViewWithColumnAndOrderSingleCondition, camlCol, camlFields.ToString(), pageSize);
                var itemsToReturn = new List<CustomListItem>();

                // A null position asks for the first page. Each later request resumes where the
                // server's returned position points.
                ListItemCollectionPosition position = null;

                do
                {
                    query.ListItemCollectionPosition = position;

                    ListItemCollection items = targetList.GetItems(query);
                    context.Load(items);

                    context.ExecuteQuery();

                    // The server returns a null position after the last page, and that null ends
                    // the do-while loop.
                    position = items.ListItemCollectionPosition;

                    foreach (var li in items)
                    {
                        // An item without an "ID" value, or with a non-int one, throws here. The
                        // catch then restarts the whole read from the first page.
                        var listItem = new CustomListItem()
                        {
                            Id = (int)li.FieldValues["ID"]
                        };

                        foreach (var field in listItemFieldsToRead)
                        {
                            // A requested field missing from FieldValues is left out, so Fields
                            // can hold fewer entries than listItemFieldsToRead.
                            if (li.FieldValues.ContainsKey(field))
                            {
                                listItem.Fields.Add(field, li.FieldValues[field]);
                            }
                        }

                        itemsToReturn.Add(listItem);
                    }
                }
                while (position != null);

                return itemsToReturn;
            }
        }
        catch (Exception exc)
        {
            // A retry discards the items gathered so far, because itemsToReturn is local to each
            // call, and the read starts again with no position.
            HandleServerException(exc);
            if (retryCount < this.configurationResolver.RetryCount)
            {
                retryCount++;
                if (exc is System.Net.WebException we)
                {
                    this.HandleWebException(sessionAccessToken, retryCount, we, null, null, null);
                }

                return this.ReadListItems(sessionAccessToken, readListId, listItemFieldsToRead, listItemFieldCaml, retryCount);
            }

            throw this.CreateMigrationException(exc);
        }
    }

    /// <summary>
    /// Create a OneDriveSync read job and returns the StartChangeToken.
    /// No call to rootGetDelta() method in Microsoft Gaph-Me-Endpoints required.
    /// </summary>
    /// <param name="sessionAccessToken">The session access token.</param>
    /// <param name="spItemIdString">The url of the item to read.</param>
    /// <param name="asyncReadOptions">The read options.</param>
    /// <param name="sourceListUri">The manifest container uri.</param>
    /// <param name="azureQueueReportUri">The report queue uri.</param>
    /// <param name="siteEncryptionKeyBase64">The encryption key as Base64.</param>
    /// <param name="retryCount">Retry count</param>
    /// <returns>Guid.</returns>
    public Guid CreateSpReadJobStartChangeToken(string sessionAccessToken,
        string spItemIdString,
        AsyncReadOptionsCsom asyncReadOptions,
        string sourceListUri,
        string azureQueueReportUri,
        string siteEncryptionKeyBase64,
        int retryCount = 0)
    {
        // Only the token is checked. The other arguments go to CreateSPAsyncReadJob unchanged.
        ThrowIf.Argument.IsEmpty(sessionAccessToken, nameof(sessionAccessToken));

        try
        {
            // The options are copied field by field into the CSOM AsyncReadOptions type. This copy
            // is rebuilt on every attempt, because each retry passes the original options object.
            AsyncReadOptions asyncReadOptions1 = new AsyncReadOptions()
            {
                IncludeDirectDescendantsOnly = asyncReadOptions.IncludeDirectDescendantsOnly,
                IncludeExtendedMetadata = asyncReadOptions.IncludeExtendedMetadata,
                IncludeSecurity = asyncReadOptions.IncludeSecurity,
                IncludeVersions = asyncReadOptions.IncludeVersions,
                StartChangeToken = asyncReadOptions.StartChangeToken
            };

            EncryptionOption encryptionOption = null;
            // A null or empty key leaves encryptionOption null, and the job is created without
            // encryption. A key that is not valid Base64 throws FormatException inside the try, so
            // it is retried like any other failure until the retries run out.
            if (!string.IsNullOrEmpty(siteEncryptionKeyBase64))
            {
                encryptionOption = new EncryptionOption();
                encryptionOption.AES256CBCKey = Convert.FromBase64String(siteEncryptionKeyBase64);
            }

            using (ClientContext context = this.GetAuthenticatedContext(sessionAccessToken))
            {

                // The job request is only queued here. jobInfo.Value can be read only after the
                // ExecuteQuery that follows.
                ClientResult<AsyncReadJobInfo> jobInfo = context.Site.CreateSPAsyncReadJob(spItemIdString, asyncReadOptions1, encryptionOption, sourceListUri, azureQueueReportUri);

                context.ExecuteQuery();

                Guid changeToken = jobInfo.Value.JobId;
                // The returned JobId serves as the change token, and an empty Guid counts as a
                // failed job creation.
                if (changeToken.Equals(Guid.Empty))
                {
                    // This is thrown inside the try, so the catch below treats it as retryable.
                    throw new MigrationApiJobException("Retrieved Empty OneDriveSync StartChangeToken for drive item-id/account-token: "
                        + "[ACCESS_TOKEN]"
                        );
                }

                return changeToken;
            }
        }
        catch (Exception exc)
        {
            HandleServerException(exc);
            if (retryCount < this.configurationResolver.RetryCount)
            {
                retryCount++;
                if (exc is System.Net.WebException we)
                {
                    this.HandleWebException(sessionAccessToken, retryCount, we, null, null, null);
                }
                else if (exc is MigrationApiJobException e)
                {
                    // A job exception, such as the empty JobId above, goes to
                    // ExponentialDelayHelper with the incremented retry count before the next
                    // attempt. Other non-web exceptions retry at once.
                    ExponentialDelayHelper.ExponentialDelay(retryCount, sessionAccessToken, e);
                }

                return this.CreateSpReadJobStartChangeToken(sessionAccessToken,
                    spItemIdString,
                    asyncReadOptions, sourceListUri,
                    azureQueueReportUri,
                    siteEncryptionKeyBase64,
                    retryCount);
            }

            throw this.CreateMigrationException(exc);
        }
    }

    /// <summary>
    /// Provision the job queue.
    /// </summary>
    /// <param name="sessionAccessToken">The session access token.</param>
    /// <param name="retryCount">Retry count</param>
    /// <returns>ProvisionedMigrationQueueInfo</returns>
    public ProvisionedMigrationQueueInfoCsom ProvisionMigrationQueue(string sessionAccessToken, int retryCount = 0)
    {
        ThrowIf.Argument.IsEmpty(sessionAccessToken, nameof(sessionAccessToken));

        try
        {
            using (ClientContext context = this.GetAuthenticatedContext(sessionAccessToken))
            {
                // The provisioning request is queued on the site. Its result is read only after
                // ExecuteQuery, and only JobQueueUri is copied into the returned object.
                ClientResult<ProvisionedMigrationQueueInfo> queueInfo = context.Site.ProvisionMigrationQueue();

                context.ExecuteQuery();

                return new ProvisionedMigrationQueueInfoCsom()
                {
                    JobQueueUri = queueInfo.Value.JobQueueUri
                };
            }
        }
        catch (Exception exc)
        {
            // Every failure, including one raised while reading queueInfo.Value, is retried by
            // calling the method again with an incremented count.
            HandleServerException(exc);
            if (retryCount < this.configurationResolver.RetryCount)
            {
                retryCount++;
                if (exc is System.Net.WebException we)
                {
                    this.HandleWebException(sessionAccessToken, retryCount, we, null, null, null);
                }

                return this.ProvisionMigrationQueue(sessionAccessToken, retryCount);
            }

            throw this.CreateMigrationException(exc);
        }
    }

}
