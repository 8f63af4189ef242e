/*
 * Reads one user's Box content. SetUp resolves the user's email to the Box id that later requests
 * run under; the other methods fetch folder and file metadata, list folders and open file streams.
 * Every request uses the base class's retry executer and _userBoxId, so SetUp must run first. For
 * the admin email no id is set, and requests pass whatever _userBoxId already holds.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Specialized;
using mireza.Migration.Box.Models;
using mireza.Migration.Core;
using Newtonsoft.Json;
using mireza.Migration.Box.Interface;
using NLog;

namespace mireza.Migration.Box
{
    public class BoxServiceReader : BoxServiceBase, IBoxServiceReader
    {
        private static readonly Logger Logger = LogManager.GetLogger(nameof(BoxServiceReader));

        /// <summary>
        /// Maps login to Box id, ignoring case; it is replaced on each SetUp that gets a user list
        /// back.
        /// </summary>
        private Dictionary<string, string> emailToBoxId = new Dictionary<string, string>();
        private string userEmail;

        public BoxServiceReader(Configuration configuration, string userId, string userEmail, string clientId,
            string clientSecret, string adminEmail)
            : base(configuration, userId, clientId, clientSecret, adminEmail)
        {
            this.userEmail = userEmail;
        }

        public override void SetUp()
        {
            var email = userEmail;
            // Asks for up to 1000 users filtered by the email. ToDictionary throws if two logins
            // are equal when case is ignored.
            var users = GetUsers(1000, email);
            if (users != null)
            {
                emailToBoxId =
                    users.ToDictionary(
                        user => user.Login,
                        user => user.Id,
                        StringComparer.OrdinalIgnoreCase);
            }

            if (emailToBoxId.ContainsKey(email) &&
                // we want the box export to get info from the user instead from the admin email, this is intentional!
                !email.Equals(_adminEmail, StringComparison.OrdinalIgnoreCase))
            {
                _userBoxId = emailToBoxId[email];
                Logger.Debug(Messages.LogBoxFoundIdForUser, _userBoxId, email);
            }

            // A non-admin email without a resolved id is fatal. An admin email passes and leaves
            // _userBoxId as it was.
            if (string.IsNullOrEmpty(_userBoxId) && !email.Equals(_adminEmail, StringComparison.OrdinalIgnoreCase))
            {
                throw new BoxException(Messages.LogBoxErrorSettingBoxId);
            }
        }

        public void SetUserEmail(string email)
        {
            // Clearing the id before SetUp means an admin email leaves it null instead of keeping
            // the previous user's id.
            _userBoxId = null; //dirty way to force using admin
            userEmail = email;
            SetUp();
        }

        public Stream GetBoxStream(InternalDocument document, long from, long to, string tempFile, int retryCount = 0)
        {
            // Files with a known size from 1 byte up to just under 10 MiB (10,485,760 bytes) get a
            // null temp file path. Size 0 and larger files keep tempFile.
            if (document.FileSize > 0 && document.FileSize < 1024 * 1024 * 10)
            {
                tempFile = null;
            }

            return _retryExecuter.Execute(
                () =>
                    _request.GetBoxFileStream(document, from, to, tempFile,
                        _userBoxId),
                Messages.LogBoxMessageGetStreamBox, null);
        }

        public BoxFolder GetFolderInformationFull(string folderId)
        {
            var parameters = new NameValueCollection { { NameValuePath, Utils.GetFieldsNameValue<BoxFolder>() } };
            return GetFolderInformation(folderId, parameters);
        }

        public BoxFolder GetFolderInformation(string folderId, NameValueCollection parameters = null)
        {
            try
            {
                // With no parameters, the plain folder endpoint is used; otherwise the fields go
                // in the query with no paging.
                var requestUrl = parameters == null
                    ? BoxUrlBuilder.GetFolderEndpoint(folderId)
                    : BoxUrlBuilder.BuildFolderUrl(folderId, parameters, null);

                var result =
                    JsonConvert.DeserializeObject<BoxFolder>(
                        _retryExecuter.Execute(
                            () => { return _request.Request(requestUrl, null, RequestMethod.Get, _userBoxId); },
                            Messages.LogBoxCommand));

                return result;
            }
            catch (BoxException ex)
            {
                Logger.Warn(ex, Messages.LogBoxErrorFolderInfo, ex.Message);
                throw;
            }
        }

        public BoxFile GetFileInformation(string fileId, NameValueCollection parameters = null)
        {
            try
            {
                var requestUrl = parameters == null
                    ? BoxUrlBuilder.GetFileEndpoint(fileId)
                    : BoxUrlBuilder.BuildFileUrl(fileId, parameters, null);

                var result = JsonConvert.DeserializeObject<BoxFile>(_retryExecuter.Execute(
                        () => { return _request.Request(requestUrl, null, RequestMethod.Get, _userBoxId); },
                        Messages.LogBoxCommand));

                return result;
            }
            catch (Exception ex)
            {
                // Unlike GetFolderInformation, every exception type is logged here before being
                // rethrown.
                Logger.Warn(ex, Messages.LogBoxErrorFileInfo, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Returns one folder's direct children without recursion. Pages of 1000 are read with
        /// BoxReadJsonConverter until a page is shorter than 1000; for example, 2500 children take
        /// pages of 1000, 1000 and 500.
        /// </summary>
        public List<BoxItem> ListFolder(string folderId)
        {
            var offset = 0;
            const int limit = 1000;
            var parameters = new NameValueCollection { { NameValuePath, Utils.GetFieldsNameValue<BoxFolder>() } };
            var result = new List<BoxItem>();
            try
            {
                int itemsCount;
                do
                {

                    var requestUrl = BoxUrlBuilder.BuildFolderUrl(folderId, parameters,
                        new BoxPaging { Limit = limit, Offset = offset });

                    Logger.Debug(Messages.LogBoxRequestUrl, requestUrl);

                    var folder =
                        JsonConvert.DeserializeObject<BoxFolder>(
                            _retryExecuter.Execute(
                                () => { return _request.Request(requestUrl, null, RequestMethod.Get, _userBoxId); },
                                Messages.LogBoxCommand), new JsonSerializerSettings
                    {
                        Converters = { new BoxReadJsonConverter() }
                    });

                    // A null folder, collection or entries list ends paging and returns the pages
                    // gathered so far.
                    if (folder?.ItemCollection?.Entries == null)
                    {
                        Logger.Debug(Messages.LogBoxEmptyFolder);
                        break;
                    }

                    var items = folder.ItemCollection.Entries;
                    itemsCount = items.Count;
                    result.AddRange(items);
                    offset += limit;
                }
                while (itemsCount == limit);

                return result;
            }
            catch (BoxException ex)
            {
                Logger.Warn(ex, Messages.LogBoxErrorListFolder, ex.Message);
                throw;
            }
        }
    }
}
