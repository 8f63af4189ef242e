/*
 * Builds the synthetic folder document that holds an organiser's calendar attachments, keyed by
 * the name part of the organiser's email.
 */
using mireza.Common;
using mireza.Migration.Core;
using System.Collections.Generic;

namespace mireza.Migration.Google
{
	public class GoogleAppointmentHelper
	{
		/// <summary>
		/// The folder is empty (zero size, empty bytes, no ACL entries), sits under "root" and
		/// takes its title and file name from the configured attachments folder setting.
		/// </summary>
		public static InternalDocument BuildAppointmentAttachmentFolder(Configuration configuration, string appointmentOrganiser) =>
			new InternalDocument(
				configuration,
				StringUtil.GetEmailNamePart(appointmentOrganiser))
			{
				Id = GetCalendarAttachmentFolderId(appointmentOrganiser),
				Title = configuration.MigrateGoogleAppointmentAttachmentsFolder,
				FileName = configuration.MigrateGoogleAppointmentAttachmentsFolder,
				FileSize = 0,
				FileBytes = new byte[] { },
				AclList = new List<AclItem>(),
				ParentFolders = new List<string> { "root" },
				OriginalLocation = GetCalendarAttachmentFolderId(appointmentOrganiser),
				StreamType = DocumentLocationType.Calendar,
				IsFolder = true,
			};

		/// <summary>
		/// Id and OriginalLocation both come from this, so each organiser gets one stable folder
		/// id: the prefix followed by the email name part.
		/// </summary>
		public static string GetCalendarAttachmentFolderId(string userEmail) =>
				"CalendarAttachment-" + StringUtil.GetEmailNamePart(userEmail);
	}
}
