/*
 * Lists a user's Box content through paged, retried GET requests: users, groups, favorites,
 * collaborations, and the full folder tree below a starting folder. Every request goes through
 * _retryExecuter and _request with _userBoxId. This class never assigns _userBoxId; a subclass's
 * SetUp sets it. GetAllFilesFolders first loads the favorites into usersBookmarks. GetAllItems
 * then walks each folder page by page and passes every entry through ProcessItem, which builds the
 * entry's path, marks favorites, fetches collaborations and calls the caller's delegate. Only
 * entries the delegate accepts are kept, and only accepted folders are descended into.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using mireza.Common;
using mireza.Migration.Box.Models;
using mireza.Migration.Core;
using Newtonsoft.Json;
using NLog;

namespace mireza.Migration.Box
{
    public abstract partial class BoxServiceBase
    {
        private static readonly Logger Logger = LogManager.GetLogger(nameof(BoxServiceBase));

        /// <summary>
        /// Sends every HTTP request; it is built once in the constructor from the client
        /// credentials and the admin email.
        /// </summary>
        protected BoxRequest _request;

        protected string _adminEmail;

        protected string _userId;

        /// <summary>
        /// Box id that requests run under. It is never assigned here and is passed as it is to
        /// every request, so it is null until a subclass sets it.
        /// </summary>
        protected string _userBoxId;

        protected Configuration _configuration;

        /// <summary>
        /// Favorites loaded at the start of GetAllFilesFolders. ProcessItem reads this without a
        /// null check, so it must be filled before GetAllItems runs.
        /// </summary>
        private List<BoxItem> usersBookmarks;

        protected readonly IRetryExecuter _retryExecuter;

        protected BoxServiceBase(Configuration configuration, string userId, string clientId, string clientSecret,
            string adminEmail)
        {
            _configuration = configuration;
            _userId = userId;

            _adminEmail = adminEmail;

            _request = new BoxRequest(_configuration, _userId, clientId, clientSecret, adminEmail);
            int retryCount = _configuration.BoxRetryCountExport;
            // The retry count comes from configuration; the other two arguments are fixed values
            // handed to the manual retry configuration.
            _retryExecuter = new RetryExecuterBase(
                new RetryExecuterManualConfiguration(retryCount, 400, 10000));
        }

        public abstract void SetUp();

        /// <summary>
        /// Returns every item under parentFolderId that processItem accepted, in depth-first order.
        /// Any exception is logged with its message and rethrown to the caller.
        /// </summary>
        public List<BoxItem> GetAllFilesFolders(string parentFolderId, NameValueCollection parameters,
            string parentFolderName, int limit, BoxUserExporter.ProcessBoxItemDelegate processItem,
            int alternateRootFolderDepth = 0)
        {
            try
            {
                // The favorites are reloaded on every call, in pages of 100. This must come before
                // GetAllItems because ProcessItem reads usersBookmarks.
                usersBookmarks = GetFavorites(100);
                // Only a non-root start turns on path trimming: isRecursive reaches ProcessItem as
                // hideRootPath, which drops alternateRootFolderDepth leading path entries from
                // each item.
                bool isRecursive = !Constants.RootFolderId.Equals(parentFolderId); // Root folder

                return GetAllItems(parentFolderId, parameters, parentFolderName, limit,
                    processItem, isRecursive, alternateRootFolderDepth);
            }
            catch (Exception e)
            {
                Logger.Warn(e, Messages.LogBoxErrorListAllFileFolder, e.Message);
                throw;
            }
        }

        /// <summary>
        /// Collects all groups by offset paging. A BoxException is logged and gives null instead of
        /// a list; other exceptions propagate.
        /// </summary>
        public List<BoxGroup> GetGroups(int limit)
        {
            try
            {
                Logger.Debug("Start getting Groups");
                int offset = 0;
                int totalLoaded = 0;
                var result = new List<BoxGroup>();
                BoxCollection<BoxGroup> response;
                // Pages are requested by offset until the running count equals the reported total,
                // or an empty page arrives.
                do
                {
                    string requestUrl = BoxUrlBuilder.BuildRootUrl(new NameValueCollection(), new BoxPaging
                    {
                        Limit = limit,
                        Offset = offset
                    });
                    var responseStr = _retryExecuter.Execute(
                        () => { return _request.Request(requestUrl, null, RequestMethod.Get, _userBoxId); },
                        Messages.LogBoxCommand);

                    response = JsonConvert.DeserializeObject<BoxCollection<BoxGroup>>(responseStr);
                    result.AddRange(response.Entries);
                    if (response.Entries.Count == 0)
                    {
                        break;
                    }
                    offset += limit;
                    // Example: with limit 100 and TotalCount 250, the pages bring totalLoaded to
                    // 100, 200 and 250, and then the while test fails. If the running count never
                    // equals TotalCount exactly, only an empty page ends the loop.
                    totalLoaded += response.Entries.Count;
                } while (response.TotalCount != totalLoaded);

                Logger.Debug("Found {0} Groups", result.Count);
                return result;
            }
            catch (BoxException e)
            {
                Logger.Warn(e, Messages.LogErrorGettingGroups, e.Message);
            }
            return null;
        }

        /// <summary>
        /// Unlike GetGroups, a BoxException here is logged and rethrown rather than turned into
        /// null. A non-null filterTerm is sent as the filter_term query parameter, even when it is
        /// empty.
        /// </summary>
        public List<BoxUser> GetUsers(int limit, string filterTerm = null)
        {
            try
            {
                Logger.Debug("Start getting Users");
                var offset = 0;
                var totalLoaded = 0;
                var result = new List<BoxUser>();
                // Requests the field list derived from BoxUser under the NameValuePath key.
                var parameters = new NameValueCollection { { NameValuePath, Utils.GetFieldsNameValue<BoxUser>() } };
                if (filterTerm != null)
                {
                    parameters.Add("filter_term", filterTerm);
                }

                BoxCollection<BoxUser> response;
                // Same paging rule as GetGroups: stop when the loaded count matches TotalCount
                // or a page is empty.
                do
                {
                    string requestUrl = BoxUrlBuilder.BuildCollectionUrl(parameters,
                        new BoxPaging { Limit = limit, Offset = offset });

                    var responseStr = 
                        _retryExecuter.Execute(
                            () => { return _request.Request(requestUrl, null, RequestMethod.Get, _userBoxId); },
                            Messages.LogBoxCommand);

                    response =
                        JsonConvert.DeserializeObject<BoxCollection<BoxUser>>(responseStr);

                    result.AddRange(response.Entries);
                    if (response.Entries.Count == 0)
                    {
                        break;
                    }

                    offset += limit;
                    totalLoaded += response.Entries.Count;
                } while (response.TotalCount != totalLoaded);

                Logger.Debug("Found {0} Users", result.Count);
                return result;
            }
            catch (BoxException e)
            {
                Logger.Warn(e, Messages.LogBoxErrorGettingUsers, e.Message);
                throw;
            }
        }

        /// <summary>
        ///     'Favorites' means in box, 'bookmark'
        /// </summary>
        public List<BoxItem> GetFavorites(int limit)
        {
            // Makes one request for the top-level list, finds the entry whose Name equals
            // Constants.RootFolderId, and then pages through that entry's sub-items; only those
            // sub-items are returned. A missing list, a missing entry or an empty id gives an
            // empty list. A BoxException is logged and gives whatever was collected so far.
            BoxCollection<BoxItem> response;
            var result = new List<BoxItem>();
            try
            {
                Logger.Debug("Start getting Favorites");

                int offset = 0;
                int itemsCounter = 0;

                var parameters = new NameValueCollection { { NameValuePath, Utils.GetFieldsNameValue<BoxUser>() } };

                var url = BoxUrlBuilder.BuildDefaultUrl(parameters, new BoxPaging { Limit = limit, Offset = offset });

                var responseStrCollection =
                    _retryExecuter.Execute(
                        () => { return _request.Request(url, null, RequestMethod.Get, _userBoxId); },
                        Messages.LogBoxCommand);


                response = JsonConvert.DeserializeObject<BoxCollection<BoxItem>>(responseStrCollection);

                if (response?.Entries == null)
                {
                    Logger.Debug("No Favorites found");
                    return result;
                }

                // Matching is by Name, not Id, using case-sensitive string equality.
                var favoriteItem = response.Entries.FirstOrDefault(x => x.Name.Equals(Constants.RootFolderId));
                if (favoriteItem != null)
                {
                    string favoriteId = favoriteItem.Id;

                    if (!string.IsNullOrEmpty(favoriteId))
                    {
                        do
                        {
                            // offset is still 0 on the first pass because the top-level request
                            // did not advance it, so the sub-items are read from the start.
                            url = BoxUrlBuilder.BuildSubItemUrl(favoriteId, parameters, new BoxPaging { Limit = limit, Offset = offset });

                            responseStrCollection =
                                _retryExecuter.Execute(
                                    () => { return _request.Request(url, null, RequestMethod.Get, _userBoxId); },
                                    Messages.LogBoxCommand);

                            response =
                                JsonConvert.DeserializeObject<BoxCollection<BoxItem>>(responseStrCollection);

                            result.AddRange(response.Entries);

                            if (response.Entries.Count == 0)
                            {
                                break;
                            }
                            offset += limit;
                            itemsCounter += response.Entries.Count;
                        } while (response.TotalCount != itemsCounter);

                        Logger.Debug("Found {0} favorites", result.Count);
                    }
                }
                else
                {
                    Logger.Debug("User do not have Root Favorites");
                }
            }
            catch (BoxException e)
            {
                Logger.Warn(e, Messages.LogBoxErrorGettingFavorites, e.Message);
            }
            return result;
        }

        /// <summary>
        /// Walks one folder page by page and recurses into accepted subfolders. Each accepted
        /// folder is followed in the result by its accepted descendants before its next sibling.
        /// Another page is requested only while the previous page was full: with limit 100 and 230
        /// entries, the pages hold 100, 100 and 30.
        /// </summary>
        private List<BoxItem> GetAllItems(
            string parentFolderId,
            NameValueCollection parameters,
            string parentFolderName,
            int limit,
            BoxUserExporter.ProcessBoxItemDelegate processItem,
            bool isRecursive,
            int alternateRootFolderDepth)
        {
            var result = new List<BoxItem>();
            int offset;
            int totalFound;
            string folderName;

            // folderName only labels the log line. ProcessItem receives parentFolderName
            // unchanged, which may be null or empty at the top level.
            folderName = string.IsNullOrEmpty(parentFolderName) ? Constants.RootFolderId : parentFolderName;

            offset = 0;
            totalFound = 0;

            do
            {
                var requestUrl = BoxUrlBuilder.BuildFolderUrl(parentFolderId, parameters,
                    new BoxPaging { Limit = limit, Offset = offset });

                var responseStrCollection = 
                    _retryExecuter.Execute(
                        () => { return _request.Request(requestUrl, null, RequestMethod.Get, _userBoxId); },
                        Messages.LogBoxCommand);


                var rootFolder = JsonConvert.DeserializeObject<BoxFolder>(responseStrCollection);

                if (rootFolder == null || rootFolder.ItemCollection == null ||
                    rootFolder.ItemCollection.Entries == null)
                {
                    // A missing item collection ends this folder's walk and returns what earlier
                    // pages gathered.
                    return result;
                }

                totalFound = rootFolder.ItemCollection.Entries.Count;

                Logger.Debug(Messages.LogBoxFolderFound, new object[] {
                    rootFolder.ItemCollection.Entries.Count, folderName, parentFolderId, _userBoxId
                });

                // ReSharper disable once LoopCanBeConvertedToQuery
                foreach (var boxItem in rootFolder.ItemCollection.Entries)
                {
                    try
                    {
                        bool success;
                        // newFolderName is this item's full path. The recursive call uses it as
                        // the parent path of the item's children.
                        string newFolderName = ProcessItem(parentFolderName, boxItem, processItem, out success, isRecursive,
                            alternateRootFolderDepth);

                        if (success)
                        {
                            result.Add(boxItem);
                        }

                        // The type is compared case-sensitively with "folder". A rejected folder
                        // is neither kept nor descended into.
                        if (boxItem.Type == "folder" && success)
                        {
                            result.AddRange(GetAllItems(boxItem.Id, parameters, newFolderName, limit, processItem,
                                    isRecursive, alternateRootFolderDepth));
                        }
                    }
                    catch (BoxFolderNotFoundException)
                    {
                        // A folder that has disappeared is logged and skipped, so the walk
                        // continues with the next sibling. Any other failure is logged with the
                        // item name and rethrown, which ends the whole listing.
                        Logger.Debug(Messages.LogBoxFolderNotFound, boxItem.BuiltPath ?? Constants.RootFolderId);
                    }
                    catch (Exception ex)
                    {
                        var itemName = string.Empty;
                        if (boxItem != null)
                        {
                            itemName = boxItem.Name;
                        }
                        Logger.Warn(ex, Messages.LogBoxErrorProcessItem, new object[] { itemName, ex.Message });
                        throw;
                    }
                }

                // A folder holding an exact multiple of limit entries costs one extra request,
                // because only a short page ends the loop.
                offset += limit;
            } while (totalFound == limit);

            return result;
        }

        /// <summary>
        ///     Returns a collection of collaborations related to this item
        /// </summary>
        public BoxCollection<BoxCollaboration> GetCollaborations(BoxItem item, string itemName)
        {
            // An empty Type is logged and gives null.
            if (string.IsNullOrEmpty(item.Type))
            {
                Logger.Warn(Messages.LogBoxItemsTypeEmpty, item.Id, itemName);
                return null;
            }

            // Lower-casing sends "File" and "FILE" to the same branch. Any type other than file or
            // folder gives null without a request.
            var itemType = item.Type.ToLower();

            try
            {
                string url;
                switch (itemType)
                {
                    case "file":
                        url = BoxUrlBuilder.GetAlternateEndpoint(item.Id);
                        break;
                    case "folder":
                        url = BoxUrlBuilder.GetChildEndpoint(item.Id);
                        break;
                    default:
                        return null;
                }

                Logger.Debug(Messages.LogBoxValidItemTypeCollaborations, itemType, itemName);

                var responseStrCollection =
                    _retryExecuter.Execute(
                        () => { return _request.Request(url, null, RequestMethod.Get, _userBoxId); },
                        Messages.LogBoxCommand);

                var collaboratorCollection =
                    JsonConvert.DeserializeObject<BoxCollection<BoxCollaboration>>(responseStrCollection);

                Logger.Debug(Messages.LogBoxValidItemTypeCollaborationsFinal, new object[] {
                    collaboratorCollection.Entries.Count, itemType, item.Id, itemName
                });

                return collaboratorCollection;
            }
            catch (Exception ex)
            {
                // Any failure is logged and gives null, including a null collection that fails on
                // Entries.Count, so callers must handle a null result.
                Logger.Warn(ex, Messages.LogBoxErrorGettingCollaborator, new object[] { itemType, item.Id, itemName, ex.Message });
            }
            return null;
        }

        /// <summary>
        /// Builds the item's full path and sets Favorite when its id is in usersBookmarks. When a
        /// delegate is given, it also trims the path, fetches collaborations and lets the delegate
        /// decide success; with no delegate, success stays true.
        /// </summary>
        private string ProcessItem(string folderName, BoxItem item, BoxUserExporter.ProcessBoxItemDelegate processItem,
            out bool success, bool hideRootPath = false, int alternateRootFolderDepth = 0)
        {
            success = true;

            if (usersBookmarks.Any(b => b.Id == item.Id))
            {
                item.Favorite = true;
            }

            // Example: folderName "Docs" and Name "a.txt" give "Docs", then a separator, then
            // "a.txt". A null or empty folderName gives just "a.txt". In either case a leading
            // separator is added if it is missing.
            string fullName = folderName;
            if (!string.IsNullOrEmpty(fullName))
            {
                fullName += Constants.FolderSeparator;
            }

            fullName += item.Name;

            if (!fullName.StartsWith(Constants.FolderSeparator))
            {
                fullName = Constants.FolderSeparator + fullName;
            }

            if (processItem != null)
            {
                if (hideRootPath)
                {
                    // Removes the first alternateRootFolderDepth ancestors from the item in place.
                    // RemoveRange throws when the depth exceeds the entry count, and GetAllItems
                    // logs and rethrows that exception.
                    item.PathCollection.Entries.RemoveRange(0, alternateRootFolderDepth);

                    if (!ListExtensions.HasItems(item.PathCollection.Entries))
                    {
                        // With no ancestors left, the item is attached directly to the root id.
                        item.Parent.Id = Constants.RootFolderId;
                    }
                }

                // With sharing off, the delegate gets an empty collection. With sharing on, it may
                // get null, because GetCollaborations returns null on failure or on unknown types.
                var collaboratorCollection = new BoxCollection<BoxCollaboration>();
                if (_configuration.BoxDocumentSharingType != DocumentEmailSharingType.None)
                {
                    collaboratorCollection = GetCollaborations(item, fullName);
                }

                // ReSharper disable once PossibleNullReferenceException
                success = processItem.Invoke(item, collaboratorCollection);
            }
            return fullName;
        }

        /// <summary>
        /// Builds the address from _userId and domain, and throws a BoxException when the result
        /// fails the email check.
        /// </summary>
        protected string GetUserEmail(string domain)
        {
            var result = AsUserEmailHelper.ImportExportAsEmailAddress(_userId, domain);
            if (!result.IsValidEmail())
            {
                throw new BoxException(result + "Is not a valid email address");
            }

            return result;
        }
    }
}
