/*
 * Reads one Box user's content. SetUp resolves the user's Box id from an email, and the other
 * methods use that id to fetch folder and file metadata, list folders and open file streams.
 * SetUserEmail switches to another user by clearing the id and running SetUp again.
 */
using mireza.Migration.Box.Interface;
using mireza.Migration.Core;
using mireza.Migration.Core.Report;
using NLog;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;

namespace mireza.Migration.Box
{
    public class BoxServiceReader : BoxServiceBase, IBoxServiceReader
	{
		private Dictionary<string, string> _boxUserEmailAddresses = new Dictionary<string, string>();
		private string _boxUserEmail = string.Empty;

		public BoxServiceReader(Configuration configuration, string userId,
            string userEmail, string clientId, string clientSecret, string adminEmail, bool isExport)
			: base(configuration, userId, clientId, clientSecret, adminEmail, isExport)
		{
			this._boxUserEmail = userEmail;
		}

		private static readonly Logger log = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Looks the email up through GetUsers with the email as filter term and a page size of
		/// 1000.
		/// </summary>
		public override void SetUp()
		{
			string searchEmail = this._boxUserEmail;
			List<BoxUser> bus = this.GetUsers(1000, searchEmail);
			if (bus != null)
			{
				// Keys logins case-insensitively; ToDictionary throws if two returned logins
				// differ only in case.
				this._boxUserEmailAddresses = bus.ToDictionary(u => u.Login, u => u.Id, StringComparer.OrdinalIgnoreCase);
			}

			// For the admin email (exact, case-sensitive match) no user id is taken, so _userBoxId
			// keeps its current value.
			if (this._boxUserEmailAddresses.ContainsKey(searchEmail) && !searchEmail.Equals(_adminEmail))
			{
				this._userBoxId = this._boxUserEmailAddresses[searchEmail];

				log.Debug("Found box id: '" + this._userBoxId + "' for email: '" + searchEmail + "'");
			}

			// A non-admin email with no matching login ends in a ServiceException.
			if (string.IsNullOrEmpty(this._userBoxId) && !searchEmail.Equals(_adminEmail))
			{
				throw new ServiceException("Couldn't find the requested User for Box");
			}
		}

		public void SetUserEmail(string email)
		{
			// Cleared first so that a missing new user raises the SetUp error instead of silently
			// keeping the previous id.
			this._userBoxId = null;
            this._boxUserEmail = email; 
			this.SetUp();
		}

        public Stream GetBoxStream(InternalDocument document, long from, long to, string tempFile, int retryCount = 0)
        {
            //not needed if file is small
            if (document.FileSize > 0 && document.FileSize < 10485760L) {
                tempFile = null;
            }
            
            return _retryExecuter.Execute(() =>
            _request.GetBoxFileStream(document, from, to, tempFile, this._userBoxId), "BOX-GetBoxStream");
        }

        /// <summary>
        /// Asks for every public field of BoxFolder.
        /// </summary>
        public BoxFolder GetFolderInformationFull(string folderId)
        {
            return GetFolderInformation(folderId, new NameValueCollection { { "fields", FieldListBuilder.FillWithPublicFields(new BoxFolder()) } });
        }
        public BoxFolder GetFolderInformation(string folderId, NameValueCollection parameters = null)
		{
			try
			{
                string res = parameters == null
                    ? BoxUrlBuilder.CreateFolderInformationRequest(folderId)
                    : BoxUrlBuilder.CreateFolderInformationRequest(folderId, parameters);

                return JsonConvert.DeserializeObject<BoxFolder>(
                    _retryExecuter.Execute(() => _request.Request(res, null, RequestMethod.Get, this._userBoxId), "BOX-GetFolderInformation"));
            }
			catch (ServiceException ex)
			{
				log.Warn(ex, "Trying to read Box Folder Information. Error: " + ex.Message);
				throw;
			}
		}

		public BoxFile GetFileInformation(string fileId, NameValueCollection parameters = null)
		{
			try
			{
                string res = parameters == null
                    ? BoxUrlBuilder.CreateFileInformationRequest(fileId)
                    : BoxUrlBuilder.CreateFileInformationRequest(fileId, parameters);

                return JsonConvert.DeserializeObject<BoxFile>(
                    _retryExecuter.Execute(() => _request.Request(res, null, RequestMethod.Get, this._userBoxId), "BOX-GetFileInformation"));
			}
			catch (Exception ex)
			{
				log.Warn(ex, "Trying to read Box File Information. Error: " + ex.Message);
				throw;
			}
		}

		public List<BoxItem> ListFolder(string folderId)
		{
			BoxFolder folder;
			int offset = 0;
			int foundItems = 0;
			NameValueCollection nvParams = new NameValueCollection { { "fields", FieldListBuilder.FillWithPublicFields(new BoxFolder()) } };

			// Pages through the folder 1000 entries at a time; a page shorter than that ends the
			// loop.
			int limit = 1000;
			List<BoxItem> items = new List<BoxItem>();

			JsonSerializerSettings jss = new JsonSerializerSettings
			{
				Converters = { new BoxReadJsonConverter() }
			};

			try
			{
				do
				{
					string req = BoxUrlBuilder.CreateFolderInformationRequest(folderId, nvParams, new BoxPaging { Limit = limit, Offset = offset });

                    // Calls _request.Request directly, without the retry executor, and
                    // deserializes through BoxReadJsonConverter.
                    folder = JsonConvert.DeserializeObject<BoxFolder>(_request.Request(req, null, RequestMethod.Get, this._userBoxId), jss);

					if (folder == null || folder.ItemCollection == null || folder.ItemCollection.Entries == null)
					{
						break;
					}

					List<BoxItem> entries = folder.ItemCollection.Entries;

					foundItems = entries.Count();

					items.AddRange(entries);

					offset += limit;
				}
				while (foundItems == limit);

				return items;
			}
			catch (ServiceException ex)
			{
				log.Warn(ex, "Trying to gather contents of folder (required to be shared). Error: " + ex.Message);
				throw;
			}
		}
	}
}
