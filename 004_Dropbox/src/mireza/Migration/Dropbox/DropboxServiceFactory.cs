/*
 * Builds Dropbox reader and writer services from a shared configuration and per-run arguments. The
 * reader gets both the configuration and the arguments, while the writer gets only the arguments.
 * DropboxServiceInitArgs checks and completes the user email, then picks the retry count and
 * file-access token according to the export flag.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.v2;
using mireza.Migration.Dropbox.Interfaces;
using System;
using System.Collections.Generic;

namespace mireza.Migration.Dropbox
{
    public class DropboxServiceFactory : IDropboxServiceFactory
    {
        private readonly Configuration _configuration;

        public DropboxServiceFactory(Configuration configuration)
        {
            _configuration = configuration;
        }

        public IDropboxServiceReader CreateServiceReader(DropboxServiceInitArgs dropboxServiceInitArgs)
        {
            return new DropboxServiceReader(_configuration, dropboxServiceInitArgs);
        }

        public IDropboxServiceWriter CreateServiceWriter(DropboxServiceInitArgs dropboxServiceInitArgs)
        {
            return new DropboxServiceWriter(dropboxServiceInitArgs);
        }
    }

    public class DropboxServiceInitArgs
	{
		/// <summary>
		/// The email is checked before the configuration, so an empty email fails first even if the
		/// configuration is also null.
		/// </summary>
		public DropboxServiceInitArgs(Configuration configuration, bool isExport, string userEmailTeamFolder, bool? isTeamFolder = null)
		{	
			mireza.Common.ThrowIf.Argument.IsEmpty(userEmailTeamFolder, nameof(userEmailTeamFolder));
			mireza.Common.ThrowIf.Argument.IsNull(configuration, nameof(configuration));
			IsExport = isExport;
			UserEmail = userEmailTeamFolder;

			// The next block avoids incorrectly setting the Dropbox Admin Email to the team member
			//							when the login string is not a valid email.
			//							It's done earlier to include the possibility of overriding the Admin Email with the
			//							config.DropboxAdminEmail value
			if (!mireza.Common.StringUtil.IsValidEmail(this.UserEmail) && isTeamFolder != null && !isTeamFolder.Value)
			{
				var throwEx = true;
				if (!IsExport)
				{
					this.UserEmail += $"@{configuration.DropboxDomain}";
					throwEx = !mireza.Common.StringUtil.IsValidEmail(this.UserEmail);
				}
				if (throwEx)
				{
					throw new Exception($"{this.UserEmail} {ErrorMessages.DROPBOX_EMAIL_NOT_VALID}");
				}
			}

			// Export and import each read their own retry and token settings.
			MaxRetryCount = IsExport ? configuration.DropboxRetryCountExport : configuration.DropboxRetryCount;

			// The dictionary holds exactly one entry, keyed FileAccess.
			var tokens = new Dictionary<DropboxTokenType, string>();
			if (IsExport)
			{
				tokens.Add(DropboxTokenType.FileAccess, configuration.DropboxTeamMemberFileAccessTokenExport);
			}
			else
			{
				tokens.Add(DropboxTokenType.FileAccess, configuration.DropboxTeamMemberFileAccessToken);
			}

			Tokens = tokens;
			Configuration = configuration;

			// Support for overriding the Dropbox Admin Email 
			//							when it doesn't have the Team Folder
			AdminEmail = configuration.DropboxAdminEmail;
			// The same client id is set for export and import.
			ClientId = "Dropbox Reader";
		}

		public int MaxRetryCount { get; private set; }

		public Dictionary<DropboxTokenType, string> Tokens { get; private set; }

		public bool IsExport { get; private set; }

		public string UserEmail { get; private set; }

		public string AdminEmail { get; private set; }

		public string ClientId { get; private set; }
		public Configuration Configuration { get; private set; }
	}
}
