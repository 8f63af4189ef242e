/*
 * Wraps SharePoint CSOM calls that share or unshare an object, reset unique permissions on a file
 * or folder, provision migration containers, create migration jobs with or without encryption, and
 * read a site's id. Each operation opens its own authenticated ClientContext for the site URL,
 * queues requests, runs ExecuteQuery, and copies the results into the program's own types. Every
 * catch block follows one shape: HandleServerException first; then, while the retry counter is
 * below configurationResolver.RetryCount, it increments the counter, passes a WebException to
 * HandleWebException, and calls the same method again. Once the retries run out, the error is
 * wrapped by CreateMigrationException.
 */
using mireza.Common;
using mireza.Migration.Core.OneDriveSharePoint;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using File = Microsoft.SharePoint.Client.File;

// Implementations using CSOM
internal sealed partial class OneDriveCsomClient : SharePointRequestBase, IOneDriveCsom
{
    public SharingResultCsom ShareObject(string siteUrl, string role, string loginName, string objectUrl, int objectId = 0,
        int retryCounter = 0)
    {
        // Only siteUrl and objectUrl are checked here, and an empty value throws before any
        // request is sent.
        ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));
        ThrowIf.Argument.IsEmpty(objectUrl, nameof(objectUrl));

        // This is assigned only inside the try block. The catch path either returns the result of
        // a retry or throws, so it is always set when the method reaches its final return.
        SharingResultCsom SharingResultCsom;


        try
        {
            using ClientContext w_ClientContext = GetAuthenticatedContext(siteUrl);
            // The web is loaded and a first round trip runs before the sharing call, so a bad site
            // URL or failed authentication surfaces here and enters the same retry path.
            Microsoft.SharePoint.Client.Web web = w_ClientContext.Web;
            w_ClientContext.Load(web);
            w_ClientContext.ExecuteQuery();

            // Following the CSOM signature, loginName is the people picker input, role is the role
            // value and objectId goes in the group id slot. The false and empty arguments turn off
            // ACL propagation, email sending and anonymous links, leave the email subject and body
            // empty, and do not use simplified roles.
            SharingResult result = Microsoft.SharePoint.Client.Web.ShareObject(
                web.Context,
                objectUrl,
                loginName,
                role,
                objectId,
                false,
                false,
                false,
                string.Empty,
                string.Empty,
                false);
            // SharingResult is a client object whose fields stay unset until it is loaded and a
            // second ExecuteQuery runs.
            web.Context.Load(result);
            web.Context.ExecuteQuery();
            // StatusCode is an enum, and ToString stores its name rather than its number.
            SharingResultCsom =
                new SharingResultCsom { StatusCode = result.StatusCode.ToString(), ErrorMessage = result.ErrorMessage };
        }
        catch (Exception w_Exception)
        {
            HandleServerException(w_Exception);

            // With RetryCount 3, the calls run with counters 0, 1, 2 and 3, and the call at 3
            // throws. That gives at most four attempts. A RetryCount of 0 means no retry.
            if (retryCounter < configurationResolver.RetryCount)
            {
                retryCounter++;

                // Only WebExceptions go to HandleWebException, and here Forbidden is passed in its
                // status code list. Any other exception is retried straight away.
                if (w_Exception is System.Net.WebException w_WebException)
                    HandleWebException(
                        siteUrl,
                        retryCounter,
                        w_WebException,
                        null,
                        new List<System.Net.HttpStatusCode> { System.Net.HttpStatusCode.Forbidden },
                        null);

                // Each retry opens a fresh context and returns its result straight to the caller.
                return ShareObject(siteUrl, role, loginName, objectUrl, objectId, retryCounter);
            }

            throw CreateMigrationException(w_Exception);
        }

        return SharingResultCsom;
    }

    /// <summary>
    /// Follows the same flow and retry rules as ShareObject, but calls the CSOM UnshareObject with
    /// only the object URL.
    /// </summary>
    public SharingResultCsom UnShareObject(string siteUrl, string objectUrl, int retryCounter = 0)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));
        ThrowIf.Argument.IsEmpty(objectUrl, nameof(objectUrl));

        SharingResultCsom SharingResultCsom;


        try
        {
            using ClientContext w_ClientContext = GetAuthenticatedContext(siteUrl);
            Microsoft.SharePoint.Client.Web web = w_ClientContext.Web;
            w_ClientContext.Load(web);
            // The extra round trip checks the site and the authentication before the unshare
            // request is queued.
            w_ClientContext.ExecuteQuery();

            SharingResult result = Microsoft.SharePoint.Client.Web.UnshareObject(web.Context, objectUrl);
            // The result fields are filled only by this load and the following ExecuteQuery.
            web.Context.Load(result);
            web.Context.ExecuteQuery();
            SharingResultCsom =
                new SharingResultCsom { StatusCode = result.StatusCode.ToString(), ErrorMessage = result.ErrorMessage };
        }
        catch (Exception w_Exception)
        {
            HandleServerException(w_Exception);

            if (retryCounter < configurationResolver.RetryCount)
            {
                retryCounter++;

                // Forbidden is passed in the status list here too, matching ShareObject.
                if (w_Exception is System.Net.WebException w_WebException)
                    HandleWebException(
                        siteUrl,
                        retryCounter,
                        w_WebException,
                        null,
                        new List<System.Net.HttpStatusCode> { System.Net.HttpStatusCode.Forbidden },
                        null);

                return UnShareObject(siteUrl, objectUrl, retryCounter);
            }

            throw CreateMigrationException(w_Exception);
        }

        return SharingResultCsom;
    }

    /// <summary>
    /// isFolder chooses which helper to use, because files and folders are fetched through
    /// different Web methods. Both helpers start their own retry count at 0.
    /// </summary>
    public void ResetRoleInheritance(
        string siteUrl,
        string objectUrl,
        bool isFolder)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));
        ThrowIf.Argument.IsEmpty(objectUrl, nameof(objectUrl));

        if (isFolder)
            ResetFolderRoleInheritance(siteUrl, objectUrl);
        else
            ResetFileRoleInheritance(siteUrl, objectUrl);
    }


    /// <summary>
    /// Resets a file's list item to inherit its parent's permissions, but only when it has unique
    /// role assignments.
    /// </summary>
    private void ResetFileRoleInheritance(string siteUrl, string fileUrl, int retryCounter = 0)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));
        ThrowIf.Argument.IsEmpty(fileUrl, nameof(fileUrl));

        try
        {
            using (ClientContext w_ClientContext = GetAuthenticatedContext(siteUrl))
            {
                Microsoft.SharePoint.Client.Web web = w_ClientContext.Web;
                // FromDecodedUrl treats the path as already decoded, so characters such as % or #
                // in names are read literally.
                ResourcePath resourceFileUrl = ResourcePath.FromDecodedUrl(fileUrl);
                File w_FileToBreakInheritance = web.GetFileByServerRelativePath(resourceFileUrl);
                // Only these properties are requested, and HasUniqueRoleAssignments is the one the
                // next check reads.
                w_ClientContext.Load(
                    w_FileToBreakInheritance,
                    fileAux => fileAux.UniqueId,
                    fileAux => fileAux.ServerRelativeUrl,
                    fileAux => fileAux.ListItemAllFields.Id,
                    fileAux => fileAux.ListItemAllFields.HasUniqueRoleAssignments,
                    fileAux => fileAux.ServerRelativePath
                    );
                // This round trip fetches the inheritance flag. If the item already inherits, the
                // method returns without sending a change.
                w_ClientContext.ExecuteQuery();

                //inherits?
                if (!w_FileToBreakInheritance.ListItemAllFields.HasUniqueRoleAssignments)
                    return;

                // The reset and the Update are only queued here and nothing reaches the server
                // yet.
                w_FileToBreakInheritance.ListItemAllFields.ResetRoleInheritance();
                w_FileToBreakInheritance.Update();
                logger2.Trace("ExecuteQuery() ResetRoleInheritance on file {0}", fileUrl);

                // This second ExecuteQuery sends the queued reset.
                w_ClientContext.ExecuteQuery();
                logger2.Trace("ExecuteQuery() ResetRoleInheritance on file {0}", fileUrl);
            }
        }
        catch (Exception w_Exception)
        {
            HandleServerException(w_Exception);

            if (retryCounter < configurationResolver.RetryCount)
            {
                retryCounter++;

                // Unlike the sharing methods, this passes no status code list to
                // HandleWebException.
                if (w_Exception is System.Net.WebException w_WebException)
                    HandleWebException(
                        siteUrl,
                        retryCounter,
                        w_WebException,
                        null,
                        null,
                        null);

                ResetFileRoleInheritance(siteUrl, fileUrl, retryCounter:  retryCounter);
                // The return stops the original call from falling through to the throw after a
                // retry has already handled the work.
                return;
            }
            throw CreateMigrationException(w_Exception);
        }
    }

    /// <summary>
    /// This is the folder version of ResetFileRoleInheritance, with the same two round trips: the
    /// inheritance check comes first and the reset is sent only when the folder has unique
    /// permissions.
    /// </summary>
    private void ResetFolderRoleInheritance(string siteUrl, string folderUrl, int retryCounter = 0)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));
        ThrowIf.Argument.IsEmpty(folderUrl, nameof(folderUrl));

        try
        {
            using (ClientContext w_ClientContext = GetAuthenticatedContext(siteUrl))
            {
                Microsoft.SharePoint.Client.Web web = w_ClientContext.Web;
                // The folder path is also treated as decoded, just like the file path.
                ResourcePath resourceFolderUrl = ResourcePath.FromDecodedUrl(folderUrl);
                Folder w_FolderToBreakInheritance = web.GetFolderByServerRelativePath(resourceFolderUrl);
                w_ClientContext.Load(
                    w_FolderToBreakInheritance,
                    folderAux => folderAux.UniqueId,
                    folderAux => folderAux.ServerRelativeUrl,
                    folderAux => folderAux.ListItemAllFields.Id,
                    folderAux => folderAux.ListItemAllFields.HasUniqueRoleAssignments,
                    folderAux => folderAux.ServerRelativePath
                    );

                // If an item already inherits, this check ends the method after a single request.
                w_ClientContext.ExecuteQuery();

                //inherits?
                if (!w_FolderToBreakInheritance.ListItemAllFields.HasUniqueRoleAssignments)
                    return;

                w_FolderToBreakInheritance.ListItemAllFields.ResetRoleInheritance();
                w_FolderToBreakInheritance.Update();
                logger2.Trace("ResetRoleInheritance() on the folder {0}", folderUrl);

                // Only this call sends the queued reset and Update for the folder.
                w_ClientContext.ExecuteQuery();
                logger2.Trace("ExecuteQuery() ResetRoleInheritance on folder {0}", folderUrl);
            }
        }
        catch (Exception w_Exception)
        {
            HandleServerException(w_Exception);

            if (retryCounter < configurationResolver.RetryCount)
            {
                retryCounter++;

                if (w_Exception is System.Net.WebException w_WebException)
                    HandleWebException(
                        siteUrl,
                        retryCounter,
                        w_WebException,
                        null,
                        null,
                        null);

                ResetFolderRoleInheritance(
                    siteUrl, 
                    folderUrl,
                    retryCounter: retryCounter);
                // As in the file helper, the return after the recursive retry keeps the method
                // from reaching the throw.
                return;
            }
            throw CreateMigrationException(w_Exception);
        }
    }


    //Migration
    public ProvisionedMigrationContainersInfoCsom ProvisionMigrationContainers(string siteUrl, int retryCounter = 0)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));

        try
        {
            using ClientContext clientContext = GetAuthenticatedContext(siteUrl);
            // The ClientResult value can be read only after the ExecuteQuery below.
            ClientResult<ProvisionedMigrationContainersInfo> result = clientContext.Site.ProvisionMigrationContainers();
            clientContext.ExecuteQuery();

            // The service's data container URI, encryption key and metadata container URI are
            // copied into the program's own type.
            return new ProvisionedMigrationContainersInfoCsom
            {
                DataContainerUri = result.Value.DataContainerUri,
                EncryptionKey = result.Value.EncryptionKey,
                MetadataContainerUri = result.Value.MetadataContainerUri,
            };
        }
        catch (Exception w_Exception)
        {
            HandleServerException(w_Exception);

            if (retryCounter <  configurationResolver.RetryCount)
            {
                retryCounter++;

                if (w_Exception is System.Net.WebException w_WebException)
                    HandleWebException(
                        siteUrl,
                        retryCounter,
                        w_WebException,
                        null,
                        null,
                        null);

                return ProvisionMigrationContainers(siteUrl, retryCounter);
            }

            throw CreateMigrationException(w_Exception);
        }
    }

    /// <summary>
    /// Only siteUrl is validated. The source id, container URIs and partition list name go to the
    /// server unchecked.
    /// </summary>
    public Guid CreateMigrationJob(string siteUrl, Guid sourceId, string containerUri, string metadataContainer, string partitionListName, int retryCounter = 0)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));

        try
        {
            using ClientContext w_ClientContext = GetAuthenticatedContext(siteUrl);
            // The job id in Result.Value exists only after ExecuteQuery succeeds.
            ClientResult<Guid> Result = w_ClientContext.Site.CreateMigrationJob(sourceId, containerUri, metadataContainer, partitionListName);
            w_ClientContext.ExecuteQuery();

            return Result.Value;
        }
        catch (Exception w_Exception)
        {
            HandleServerException(w_Exception);

            if (retryCounter < configurationResolver.RetryCount)
            {
                retryCounter++;

                if (w_Exception is System.Net.WebException w_WebException)
                    HandleWebException(
                        siteUrl,
                        retryCounter,
                        w_WebException,
                        null,
                        null,
                        null);

                return CreateMigrationJob(siteUrl, sourceId, containerUri, metadataContainer, partitionListName, retryCounter);
            }

            throw CreateMigrationException(w_Exception);
        }
    }

    public Guid CreateMigrationJobEncrypted(
        string siteUrl, 
        Guid sourceId, 
        string containerUri,
        string metadataContainer, 
        string partitionListName,
        string encryptionKey,
        int retryCounter = 0)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));

        try
        {
            // A null or empty key leaves the encryption option null, and the job request is still
            // sent through CreateMigrationJobEncrypted.
            EncryptionOption w_EncryptionOption = null;
            if (!string.IsNullOrEmpty(encryptionKey))
            {
                // The key must be Base64. A bad value makes FromBase64String throw inside the try,
                // so it goes through the retry loop like a server error and is wrapped once the
                // retries run out.
                w_EncryptionOption = new EncryptionOption
                {
                    AES256CBCKey = Convert.FromBase64String(encryptionKey),
                };
            }

            using ClientContext w_ClientContext = GetAuthenticatedContext(siteUrl);
            // The call passes the same job arguments as CreateMigrationJob, plus the optional AES
            // key.
            ClientResult<Guid> Result = w_ClientContext.Site.CreateMigrationJobEncrypted(sourceId, containerUri, metadataContainer, partitionListName, w_EncryptionOption);
            w_ClientContext.ExecuteQuery();

            return Result.Value;
        }
        catch (Exception w_Exception)
        {
            HandleServerException(w_Exception);

            if (retryCounter < configurationResolver.RetryCount)
            {
                retryCounter++;

                if (w_Exception is System.Net.WebException w_WebException)
                    HandleWebException(
                        siteUrl,
                        retryCounter,
                        w_WebException,
                        null,
                        null,
                        null);

                return CreateMigrationJobEncrypted(siteUrl, sourceId, containerUri, metadataContainer, partitionListName, encryptionKey, retryCounter);
            }

            throw CreateMigrationException(w_Exception);
        }
    }

    public string GetSiteIdByUrl(string siteUrl, int retryCounter = 0)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));

        try
        {
            using ClientContext w_ClientContext = GetAuthenticatedContext(siteUrl);
            // Only Site.Id is requested, which keeps the round trip small.
            w_ClientContext.Load(
                w_ClientContext.Site,
                site => site.Id);

            w_ClientContext.ExecuteQuery();

            // Guid.ToString uses the default hyphenated format of 32 hex digits in five groups.
            return w_ClientContext.Site.Id.ToString();
        }
        catch (Exception w_Exception)
        {
            HandleServerException(w_Exception);
            // This retry path passes no status list, like the reset and migration methods.
            if (retryCounter < configurationResolver.RetryCount)
            {
                retryCounter++;

                if (w_Exception is System.Net.WebException w_WebException)
                    HandleWebException(
                        siteUrl,
                        retryCounter,
                        w_WebException,
                        null,
                        null,
                        null);

                return GetSiteIdByUrl(siteUrl, retryCounter);
            }

            throw CreateMigrationException(w_Exception);
        }
    }
}
