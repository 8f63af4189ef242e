/*
 * Converts a Google Calendar event into the internal appointment model, and completes an already
 * built mail message with flags, labels and folder, for the migration pipeline. ExportAppointment
 * filters the event by date, maps it, appends exception and replacement dates from the series'
 * modified instances to the recurrence rule, and downloads Drive attachments into the appointment
 * through a DriveFileExporter. The mapped appointment is held in a field that ProcessRecurrences
 * and ProcAttachment both write to, so mapping must come before either runs. ExportMailMessage
 * works on a separate field and sets flags, labels and folder before it checks required fields and
 * post-processes the message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using mireza.Common;
using mireza.Common.Utils;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Google;
using Resources = mireza.Migration.Google.Resources;
using mireza.Migration.Google.Export;

using Google.Apis.Calendar.v3.Data;

internal sealed class GoogleAppointmentExporter : ItemExporterBase, IDisposable
{
	private static readonly NLog.Logger logger_ = NLog.LogManager.GetLogger(nameof(GoogleAppointmentExporter));

	public GoogleAppointmentExporter(
		mireza.Migration.Core.Configuration configuration,
		UserConfiguration user,
		string messageId,
		MessageType messageType,
		DateTime startTime) : base(configuration)
	{
		this._messageId = messageId;
		this._messageType = messageType;
		this._user = user;
		this._userId = this._user.ImportName;
		this._startTime = startTime;
	}

	public new void Dispose()
	{
		base.Dispose();
	}

	/// <summary>
	/// Returns false for out-of-range or start-less events. Other failures retry recursively up to
	/// retryCount 5, and the retries pass the exporter on, so they keep the attachments.
	/// </summary>
	public bool ExportAppointment(Event eventItem, List<Event> modifiedEvents, string timezoneId, string timezoneRegion, bool federatedAccount, string calendarId, int retryCount, DriveFileExporter fileExporter)
	{
		bool result = false;
		try
		{
			string eventItemSummary = eventItem.Summary ?? string.Empty;
			string recurrenceRule = GoogleEventMapper.GetRecurrenceRule(eventItem);
			var start = GoogleAppointmentDateParser.ParseStartDate(eventItem);

			// The date filter sees the summary, recurrence rule and parsed start; a false result
			// here is a skip, not a failure, and is never retried.
			if (!AppointmentFilter.CheckAppointmentDateIsInRange(this._configuration, this._messageId, eventItemSummary, recurrenceRule, start))
			{
				return false;
			}

			var ownerEmail = GoogleAddressUtil.GetEmail(this._user, this._configuration, Direction.Import);

			logger_.Debug("preparing event", this._messageId);

			if (eventItem.Start == null)
			{
				logger_.Debug("no valid start date object is present", this._messageId);
				return false;
			}

			this._appointmentMessage =
				GoogleEventMapper.ToInternalAppointment(
					this._configuration,
					eventItem,
					this._messageId,
					this._userId,
					timezoneId,
					ownerEmail,
					calendarId,
					timezoneRegion);

			this._appointmentMessage.IsOwner = IsAppointmentOwner(this._appointmentMessage.FromAddress, ownerEmail);

			// Both steps write into the appointment that was just mapped, so they must stay after
			// the mapping call.
			ProcessRecurrences(modifiedEvents);
			ProcessAttachments(eventItem, fileExporter);

			logger_.Debug("Event prepared successfully", this._appointmentMessage.Id); 
			result = true;
		}
		catch (AttachmentSizeExceededException attEx)
		{
			logger_.Warn("Event not prepared because of unavailable attachment. || {0} || {1}", this._messageId, attEx.Message);
			throw;
		}
		catch (Exception ex)
		{
			// Recursion counts retryCount upwards: starting at 0, attempts run with values 0 to 5,
			// and the one at 5 rethrows, so there are six tries in all. Each retry maps the event
			// again from scratch.
			if (retryCount > 4)
			{
				logger_.Warn("Event not prepared after 3 retries || {0} || {1}", this._messageId, ex.Message);
				throw;
			}

			logger_.Warn("Event not prepared - retry in 5s || {0} || {1}", this._messageId, ex.Message);

			result = ExportAppointment(eventItem, modifiedEvents, timezoneId, timezoneRegion, federatedAccount, calendarId, retryCount + 1, fileExporter);
		}

		return result;
	}

	/// <summary>
	/// Downloads each Drive-backed attachment into the appointment and then enforces a total of
	/// 500,000,000 bytes. Attachments with no FileId, a filtered extension or a failed download are
	/// skipped; failures are only logged at debug level and do not count toward the total. Example:
	/// two files of 250,000,000 bytes count 250,000,600 each, 500,001,200 in all, which exceeds the
	/// limit and throws after both are already attached.
	/// </summary>
	private void ProcessAttachments(Event eventItem, DriveFileExporter fileExporter)
	{
		if (fileExporter == null)
		{
			return;
		}

		if (eventItem.Attachments == null || eventItem.Attachments.Count == 0)
		{
			return;
		}

		long totalSize = 500 * 1000 * 1000;
		long runningTotalSize = 0;
		long minSize = 600; // assume that the overhead of the MIME code on the attachment is at least 600 bytes

		foreach (var currentAttachment in eventItem.Attachments)
		{
			if (currentAttachment.FileId != null)
			{
				try
				{
					if (AppointmentFilter.CheckAttachmentExtensionFiltered(
						this._configuration,
						currentAttachment.FileId,
						currentAttachment.Title))
					{
						continue;
					}

					long attachLength = this.ProcAttachment(fileExporter, currentAttachment);

					runningTotalSize += attachLength + minSize;

					logger_.Trace("Attach {0}: {1} + {2} = {3}", currentAttachment.FileId, attachLength, minSize, runningTotalSize);
				}
				catch (Exception ex)
				{
					logger_.Debug(ex);
				}
			}
		}

		if (runningTotalSize > totalSize)
		{
			throw new AttachmentSizeExceededException(
				string.Format(
					Resources.AppointmentMessageHasTooManyAttachmentsErrorFormat,
					eventItem.Attachments.Count,
					runningTotalSize,
					totalSize));
		}
	}

	/// <summary>
	/// Opens a new source stream for each attachment and requests offsets 0 and 0, which the
	/// downloader treats as the whole file. The content is buffered fully in memory before it is
	/// added to the appointment, and the byte count is returned for the size limit. Any error is
	/// logged and rethrown as GoogleExporterException, and the source stream is disposed in every
	/// case.
	/// </summary>
	private long ProcAttachment(DriveFileExporter fileExporter, EventAttachment currentAttachment)
	{
		IDisposableSourceStream disposableStream = null;
		long attachLength = 0;
		try
		{
			logger_.Debug(@"Processing Google attachment.", currentAttachment.FileId, currentAttachment.Title);
			disposableStream = fileExporter.OpenSourceStream(null);
			var internalDocument = new InternalDocument(this._configuration, this._userId)
			{
				Id = currentAttachment.FileId,
				OriginalLocation = currentAttachment.FileId,
				Title = currentAttachment.Title,
				MimeType = currentAttachment.MimeType,
			};

			using (var documentStream = disposableStream.Stream(internalDocument, 0, 0))
			using (var memoryStream = new System.IO.MemoryStream())
			{
				documentStream.CopyTo(memoryStream);
				var content = memoryStream.ToArray();
				attachLength = memoryStream.Length;

				this._appointmentMessage.Attachments.Add(
					new ItemAttachment
					{
						Content = content,
						FileName = internalDocument.Title,
						IsInline = false,
						MessageType = MessageType.Document,
					});
			}
		}
		catch (Exception ex)
		{
			var errorMessage = $"Failed to process and export attachment - item-ID: {currentAttachment.FileId} - {ex.Message}";
			logger_.Warn(errorMessage);
			throw new GoogleExporterException(errorMessage);
		}
		finally
		{
			disposableStream?.Dispose();
		}

		return attachLength;
	}

	/// <summary>
	/// Turns the series' modified instances into EXDATE and RDATE lines appended to the recurrence
	/// rule. A cancelled instance only removes its original slot; an edited or moved one removes
	/// its original slot and adds its new start, so it appears once, at the new time. Times are
	/// converted to UTC and sorted, and each line ends with a Windows line break. Example: one
	/// cancelled and one moved instance give an EXDATE line with two times and an RDATE line with
	/// one.
	/// </summary>
	private void ProcessRecurrences(List<Event> modifiedEvents)
	{
		if (modifiedEvents != null && modifiedEvents.Count > 0)
		{
			var exDatesStr = new StringBuilder();
			var rDatesEx = new List<DateTime>();
			var rDatesMod = new List<DateTime>();
			foreach (var modifiedEvent in modifiedEvents)
			{
				if ("cancelled".Equals(modifiedEvent.Status))
				{
					if (modifiedEvent.OriginalStartTime.DateTimeDateTimeOffset != null)
					{
						rDatesEx.Add(modifiedEvent.OriginalStartTime.DateTimeDateTimeOffset.Value.UtcDateTime);
					}
				}
				else
				{
					if (modifiedEvent.OriginalStartTime.DateTimeDateTimeOffset != null)
					{
						// Add RecurrenceID to the exception list as well
						rDatesEx.Add(modifiedEvent.OriginalStartTime.DateTimeDateTimeOffset.Value.UtcDateTime);
					}

					if (modifiedEvent.Start.DateTimeDateTimeOffset != null)
					{
						rDatesMod.Add(modifiedEvent.Start.DateTimeDateTimeOffset.Value.UtcDateTime);
					}
				}
			}

			rDatesEx.Sort();
			rDatesMod.Sort();

			// Append a constructed EX-Dates and append to the recurrence-rule
			if (rDatesEx.Count > 0)
			{
				exDatesStr.Append("EXDATE;TZID=UTC:");
				exDatesStr.AppendWindowsEndOfLine(string.Join(",", rDatesEx.Select(ICalHelper.GetZTime)));
			}

			if (rDatesMod.Count > 0)
			{
				// append a constructed R-Dates and append the recurrence-rule
				exDatesStr.Append("RDATE;TZID=UTC:");
				exDatesStr.AppendWindowsEndOfLine(string.Join(",", rDatesMod.Select(ICalHelper.GetZTime)));
			}

			// The rule must end in a newline so the appended lines start on their own line; this
			// newline is added even when no dates were collected.
			if (!this._appointmentMessage.RecurranceRule.EndsWith(Environment.NewLine))
			{
				this._appointmentMessage.RecurranceRule += Environment.NewLine;
			}

			this._appointmentMessage.RecurranceRule += exDatesStr;
		}
	}

	/// <summary>
	/// Sets an already built message's flags and labels from its Gmail labels, strips its
	/// attachments in some modes, and returns false when required fields are missing; errors are
	/// logged and rethrown without retry.
	/// </summary>
	public bool ExportMailMessage(IInternalMailMessage emailMessage, List<string> labels, UserStatistics userStats, MailProcessingMode mode)
	{
		bool result;

		try
		{
			logger_.Debug("Preparing message", this._messageId);

			this._emailMessage = emailMessage;

			this._emailMessage.Id = this._messageId;
			this._emailMessage.UserId = this._userId;
			this._emailMessage.IsChat = mode == MailProcessingMode.Chat;
			this._emailMessage.IsRead = !labels.Contains(MessageLabels.Unread);
			this._emailMessage.IsDraft = labels.Contains(MessageLabels.Draft);
			this._emailMessage.IsFlagged = labels.Contains(MessageLabels.Starred);
			this._emailMessage.IsInbox = labels.Contains(MessageLabels.Inbox);
			this._emailMessage.IsSent = labels.Contains(MessageLabels.Sent);
			this._emailMessage.IsTrash = labels.Contains(MessageLabels.Trash);

			// Important and Spam are carried over only in deprovisioning mode.
			if (this._configuration.IsDeprovisioningMode)
			{
				this._emailMessage.IsImportant = labels.Contains(MessageLabels.Important);
				this._emailMessage.IsSpam = labels.Contains(MessageLabels.Spam);
			}

			// The first label left after filtering and sorting becomes the folder; every remaining
			// label, that one included, is also added as a label.
			var labelsProcessed = ImapFolderParser.FilterAndSortFolders(labels);
			if (labelsProcessed.Count > 0)
			{
				this._emailMessage.FolderName = labelsProcessed[0];
				foreach (var label in labelsProcessed)
				{
					this._emailMessage.AddLabel(label);
				}
			}

			// Outside deprovisioning, when attachments are not migrated, the message loses its
			// attachments and, if configured, gets a label marking it as modified.
			if (!this._configuration.IsDeprovisioningMode && !this._configuration.MigrateAttachments)
			{
				if (this._configuration.LabelModifiedMessages && !string.IsNullOrEmpty(this._configuration.ModifiedMessagesLabel))
				{
					this._emailMessage.AddLabel(this._configuration.ModifiedMessagesLabel);
				}

				this._emailMessage.DropAttachments();
			}

			if (!CheckRequiredFields(this._emailMessage, this._configuration.GoogleExportDomain, false))
			{
				result = false;
				return result;
			}

			PostProcessMessage(userStats, this._user);

			result = true;
		}
		catch (Exception ex)
		{
			logger_.Warn(ex, "Error occurred while preparing e-mail messages. || {0}", new object[] { this._messageId, ex.Message });
			throw;
		}

		return result;
	}
}
