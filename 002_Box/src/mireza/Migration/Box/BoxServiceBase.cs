/*
 * Wraps the Box REST API for one migration user: the constructor builds a BoxRequest and a retry
 * executor, and every remote call here runs _request.Request inside _retryExecuter.Execute with
 * _userBoxId as the acting user. Groups, users and favorites are read page by page with offset and
 * limit. GetAllFilesFolders first caches the favorites, then walks a folder tree recursively. For
 * each entry, processItem builds a backslash path, flags favorites, optionally loads
 * collaborations, and lets a caller delegate decide whether the entry is kept and descended into.
 * Subclasses supply SetUp; in the reader it resolves _userBoxId from an email.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Report;
using NLog;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace mireza.Migration.Box
{
	public abstract class BoxServiceBase
	{
		protected BoxRequest _request;
		protected string _adminEmail;
		private bool isExport;
		protected string _userId;
		/// <summary>
		/// Box id of the user whose content is read; it is passed to every request and stays null
		/// until a subclass sets it.
		/// </summary>
		protected string _userBoxId;
		protected Configuration _configuration;
        /// <summary>
        /// Favorites of the current user, reloaded by each GetAllFilesFolders call. processItem
        /// searches this list by item id, so it must be loaded before the private walk runs.
        /// </summary>
        private List<BoxItem> _favorites;
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        protected readonly ConcurrentDictionary<string, BoxItem> _treeFolderPaths = new ConcurrentDictionary<string, BoxItem>();
        public abstract void SetUp();
        protected readonly IRetryExecuter _retryExecuter;

		public BoxServiceBase(Configuration configuration, string userId, string clientId, string clientSecret, string adminEmail, bool isExport)
		{
			this._configuration = configuration;
			this._userId = userId;
			this._adminEmail = adminEmail;
			this.isExport = isExport;
			this._request = new BoxRequest(this._configuration, this._userId, clientId, clientSecret, adminEmail, this.isExport);
            // Export and import modes take their retry counts from separate configuration
            // settings.
            int retryCount = this.isExport ? this._configuration.BoxRetryCountExport : this._configuration.BoxRetryCount;
            this._retryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(retryCount, 400, 10000));
		}

		public List<BoxItem> GetAllFilesFolders(string parentFolderId, NameValueCollection parameters, string parentFolderName, int limit, BoxUserExporter.ProcessBoxItemDelegate processItem, int alternateRootFolderDepth = 0)
		{
			try
			{
                // Reloaded on every walk with a page size of 100. GetFavorites returns an empty
                // list rather than null when nothing is found, so processItem can search it.
                _favorites = GetFavorites(100);
                // A walk starting below the root makes processItem trim each item's leading path
                // entries by alternateRootFolderDepth.
                bool hasParent = !Core.FOLDERROOT.Equals(parentFolderId);
				return this.getAllFilesFolders(parentFolderId, parameters, parentFolderName, limit, processItem, hasParent, alternateRootFolderDepth);
			}
			catch (Exception ex)
			{
				log.Warn(ex, "Trying to gather all folders. Error: " + ex.Message);
				// Logged and rethrown, so the caller still sees the failure.
				throw;
			}
		}

		public List<BoxGroup> GetGroups(int limit)
		{
			try
			{
				log.Debug("Gathering all groups");

				int offset = 0;
                int foundItems = 0;
				List<BoxGroup> allGroups = new List<BoxGroup>();

				BoxCollection<BoxGroup> groups;

				// Pages until the counted entries equal TotalCount. With limit 100 and 250 groups,
				// pages of 100, 100 and 50 bring foundItems to 250 and end the loop. An empty page
				// stops it early.
				do
				{
					string req = BoxUrlBuilder.CreateGroupsRequest(new NameValueCollection(), new BoxPaging { Limit = limit, Offset = offset });
					groups = JsonConvert.DeserializeObject<BoxCollection<BoxGroup>>(
                        _retryExecuter.Execute(() => _request.Request(req, null, RequestMethod.Get, _userBoxId), "BOX-GetGroups"));

                    allGroups.AddRange(groups.Entries);
                    if (groups.Entries.Count == 0)
                    {
                        break;
                    }

					offset += limit;
                    foundItems += groups.Entries.Count;
				}
				while (groups.TotalCount != foundItems);

				log.Debug(string.Format("Found '{0}' groups", allGroups.Count));

				return allGroups;
			}
			catch(ServiceException ex)
			{
				log.Warn(ex, "Trying to gather all groups. Error: " + ex.Message);
			}
			// Unlike GetUsers, a ServiceException here is only logged, and the caller receives
			// null instead of a partial list.
			return null;
		}


		public List<BoxUser> GetUsers(int limit, string filterTerm = null)
		{
			try
			{
				log.Debug("Gathering all users");

				int offset = 0;
                int foundItems = 0;
                // Requests every public field of BoxUser so that Login and Name are filled in the
                // results.
                NameValueCollection nvParams = new NameValueCollection { { "fields", FieldListBuilder.FillWithPublicFields(new BoxUser()) } };

                // The optional filter_term parameter narrows the listing; the reader's SetUp
                // passes an email here to find one login.
                if (filterTerm != null)
				{
					nvParams.Add("filter_term", filterTerm);
				}

				List<BoxUser> allUsers = new List<BoxUser>();
                BoxCollection<BoxUser> users;

                do
				{
					string request = BoxUrlBuilder.CreateUsersRequest(nvParams, new BoxPaging { Limit = limit, Offset = offset });
					users = JsonConvert.DeserializeObject<BoxCollection<BoxUser>>(
                        _retryExecuter.Execute(() => _request.Request(request, null, RequestMethod.Get, _userBoxId), "BOX-GetUsers"));

                    allUsers.AddRange(users.Entries);
                    if (users.Entries.Count == 0)
                    {
                        break;
                    }
					offset += limit;
                    foundItems += users.Entries.Count;
                }
				while (users.TotalCount != foundItems);


				log.Debug(string.Format("Found '{0}' users", allUsers.Count));
				return allUsers;
			}
			catch (ServiceException ex)
			{
				log.Warn(ex, "Trying to gather all users. Error: " + ex.Message);
				// Rethrown after logging, unlike GetGroups, which returns null.
				throw;
			}
		}

        public List<BoxItem> GetFavorites(int limit)
        {
            // Returned empty, not null, when the first response is missing, when no All Files
            // entry exists, or when a ServiceException is caught.
            List<BoxItem> allFavoriteItems = new List<BoxItem>();
            try
            {
                log.Debug("Gathering all favorite items");

                int offset = 0;
                int foundItems = 0;
                NameValueCollection nvParams = new NameValueCollection { { "fields", FieldListBuilder.FillWithPublicFields(new BoxUser()) } };

                string request = BoxUrlBuilder.CreateFavoritesRequest(nvParams, new BoxPaging { Limit = limit, Offset = offset });

                BoxCollection<BoxItem> items = JsonConvert.DeserializeObject<BoxCollection<BoxItem>>(
                    _retryExecuter.Execute(() => _request.Request(request, null, RequestMethod.Get, _userBoxId), "BOX-GetFavorites"));

                if (items == null || items.Entries == null)
                {
                    log.Debug(string.Format("Found '0' favorite folders"));
                    return allFavoriteItems;
                }
                // The first response lists favorite collections; only the entry named All Files is
                // read further, by its id.
                BoxItem favoriteFolder = items.Entries.FirstOrDefault(item => item.Name.Equals("All Files"));
                string favoriteId;
                if (favoriteFolder != null)
                {
                    favoriteId = favoriteFolder.Id;
                    if (!string.IsNullOrEmpty(favoriteId))
                    {
                        // Pages through that collection's items, starting again at offset 0. The
                        // loop ends on an empty page or once foundItems reaches TotalCount.
                        do
                        {
                            string pageRequest = BoxUrlBuilder.CreateFavoriteItemsRequest(favoriteId, nvParams, new BoxPaging { Limit = limit, Offset = offset });
                            items = JsonConvert.DeserializeObject<BoxCollection<BoxItem>>(
                                _retryExecuter.Execute(() => _request.Request(pageRequest, null, RequestMethod.Get, _userBoxId), "BOX-GetFavorites"));

                            allFavoriteItems.AddRange(items.Entries);
                            if (items.Entries.Count == 0)
                            {
                                break;
                            }
                            offset += limit;
                            foundItems += items.Entries.Count;
                        }
                        while (items.TotalCount != foundItems && items.Entries.Count != 0);

                        log.Debug(string.Format("Found '{0}' favorite folders", allFavoriteItems.Count));
                    }
                    return allFavoriteItems;
                }
                else
                {
                    log.Debug("No All Files folder exists in favorites");
                }
                
            }
            catch (ServiceException ex)
            {
                log.Warn(ex, "Trying to gather all favorites. Error: " + ex.Message);
                return allFavoriteItems;
            }
            return allFavoriteItems;
        }




        private List<BoxItem> getAllFilesFolders(string parent_folderId, NameValueCollection request, string parentFolderName, int limit, BoxUserExporter.ProcessBoxItemDelegate processItem, bool hasParent, int alternateRootFolderDepth = 0)
		{
			// Used only in the log line; the recursion passes the built path instead.
			string folderName = string.IsNullOrEmpty(parentFolderName) ? Core.FOLDERROOT : parentFolderName;
			List<BoxItem> filesAndFolders = new List<BoxItem>();
			int offset = 0;
			int counted = 0;

			// Fetches one page of the folder's entries per pass. A full page means more may
			// follow, so with limit 100 a page of 100 continues the loop and a page of 37 ends it.
			do
			{
                string req = BoxUrlBuilder.CreateFolderInformationRequest(parent_folderId, request, new BoxPaging { Limit = limit, Offset = offset });
                BoxFolder folder = JsonConvert.DeserializeObject<BoxFolder>(
                    _retryExecuter.Execute(() => _request.Request(req, null, RequestMethod.Get, _userBoxId), "BOX-GetAllFilesFolders"));

				if (folder == null || folder.ItemCollection == null || folder.ItemCollection.Entries == null)
				{
					break;
				}

				counted = folder.ItemCollection.Entries.Count();
                log.Debug("Found {0} entries in folder id: '{1}' name: '{2}' for user '{3}'", folder.ItemCollection.Entries.Count, folderName, parent_folderId, this._userBoxId);

				bool exportFolder;
				foreach (BoxItem item in folder.ItemCollection.Entries)
				{
					try
					{
						// Returns the entry's backslash path and, through exportFolder, the
						// delegate's decision on keeping the entry.
						var folderPath = this.processItem(parentFolderName, item, processItem, out exportFolder, hasParent, alternateRootFolderDepth);
						if (exportFolder)
						{
							filesAndFolders.Add(item);
						}

						// Only accepted folders are descended into, with this entry's path as the
						// children's parent name; a rejected folder drops its whole subtree.
						if (item.Type == "folder" && exportFolder)
						{
							filesAndFolders.AddRange(this.getAllFilesFolders(item.Id, request, folderPath, limit, processItem, hasParent, alternateRootFolderDepth));
						}
					}
					catch (BoxFolderNotFoundException) {
                        log.Debug("folder not found couldn't read permissions: {0}", item.BuiltPath != null ? item.BuiltPath : "(No path)");
                    }
					catch (Exception ex)
					{
						string entry = string.Empty;
						if (item != null)
						{
							entry = item.Name;
						}
						log.Warn(ex, string.Format("Trying to process/read BoxFolder in Entries. File: '{0}' Error: {1}", entry, ex.Message));
						// Any other error is logged with the entry name and rethrown, which ends
						// the whole walk.
						throw;
					}
				}

				offset += limit;
			}
			while (counted == limit);

			return filesAndFolders;
		}

		public BoxCollection<BoxCollaboration> GetCollaborations(BoxItem item, string itemName)
		{
            // Without a type the request kind can't be chosen, so null is returned.
            if (string.IsNullOrEmpty(item.Type)) {
                log.Warn("Getting collaboration but item type is not filled: {0} Name: {1}", item.Id, itemName);
                return null;
            }
			// Lowercased before it is compared with the BoxItemType constants.
			string type = item.Type.ToLower();

			try
			{
				string body = string.Empty;

                if (type == BoxItemType.Folder)
				{
                    body = BoxUrlBuilder.CreateFolderCollaborationsRequest(item.Id);
				}
				else if (type == BoxItemType.File)
				{
                    body = BoxUrlBuilder.CreateFolderFileRequest(item.Id);
				}
				else
				{
					// Types other than folder and file have no collaborations request and yield
					// null.
					return null;
				}

				log.Debug("Getting collaborations for type: '" + type + "' Name: '" + itemName);

				BoxCollection<BoxCollaboration> bcc = JsonConvert.DeserializeObject<BoxCollection<BoxCollaboration>>(
                    _retryExecuter.Execute(() => _request.Request(body, null, RequestMethod.Get, _userBoxId), "BOX-GetCollaborations"));
				log.Debug(string.Format("Found '{0}' collaborations for type '{1}' with id '{2}' and Name: '{3}'", bcc.Entries.Count, type, item.Id, itemName));

				return bcc;
			}
			catch (Exception ex)
			{
				// Errors are logged and swallowed, so callers receive null, as in the other
				// failure cases.
				log.Warn(ex, "Trying to gather collaborations for type:'" + type + "' Name: '" + item.Id + "' Name: '" + itemName + "' Error: " + ex.Message);
			}

			return null;
		}

		private string processItem(string fullPath, BoxItem item, BoxUserExporter.ProcessBoxItemDelegate processItem, out bool proceed, bool hasParent, int alternateRootFolderDepth)
		{
            proceed = true;

            // Marks the item as favorite when its id appears in the cached favorites list.
            bool Delegate(BoxItem x) { return x.Id == item.Id; }
            if (this._favorites.Any(Delegate))
            {
                item.Favorite = true;
            }
            // Builds a path with a leading backslash. With no parent and name Docs the result is
            // \Docs; then parent \Docs and name a.txt give \Docs\a.txt.
            string folderPath = fullPath;
            if (!string.IsNullOrEmpty(folderPath))
            {
                folderPath += @"\";
            }
            folderPath += item.Name;

            if (!folderPath.StartsWith(@"\"))
            {
                folderPath = @"\" + folderPath;
            }

            // Without a delegate, proceed stays true and no collaborations are fetched, so every
            // entry is kept and every folder is descended into.
            if (processItem != null)
            {
                if (hasParent)
                {
                    // Drops the first alternateRootFolderDepth ancestors. If none remain, the
                    // parent id is set to the root, so the item is treated as lying directly under
                    // it.
                    item.PathCollection.Entries.RemoveRange(0, alternateRootFolderDepth);
                    if (item.PathCollection.Entries.Count() == 0)
                    {
                        item.Parent.Id = Core.FOLDERROOT;
                    }

                }
                // Defaults to an empty collection when sharing is off. When sharing is on,
                // GetCollaborations may hand the delegate null.
                BoxCollection<BoxCollaboration> collaborations = new BoxCollection<BoxCollaboration>();
                if (this._configuration.BoxDocumentSharingType != DocumentEmailSharingType.None)
                {
                    collaborations = GetCollaborations(item, folderPath);
                }
                proceed = processItem(item, collaborations);
            }
            return folderPath;
		}

		protected string GetUserEmail(string domain)
		{
			// Builds userId@domain and throws a ServiceException when StringUtil rejects the
			// result.
			string email = _userId + "@" + domain;
			if (!StringUtil.IsValidEmail(email))
			{
				throw new ServiceException(string.Format("Email address was not properly formatted. '{0}'", email));
			}
			return email;
		}


	}
}
