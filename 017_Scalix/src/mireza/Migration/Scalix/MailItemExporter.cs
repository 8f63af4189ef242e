/*
 * Turns one Scalix listing entry into a mail or appointment item and downloads its content.
 * PrepareMessage must run first: it reads the listing header, parses the received date, picks the
 * message type from ServerName, creates EmailMessage or AppointmentMessage, and sets _messageId.
 * ExportMessage then filters by date, fetches the raw MIME, marks unread mail as read, loads it
 * and validates it. ExportAppointment instead downloads the ics attachment and parses it. Both
 * retry failed downloads by calling themselves with a higher retry count.
 */
using System;
using NLog;
using mireza.Migration.Core;

namespace mireza.Migration.Scalix
{
	internal sealed class MailItemExporter : ScalixItemExporter
	{
        private static NLog.Logger logger = NLog.LogManager.GetLogger("ea");

		/// <summary>
		/// Decides IsSent, IsInbox and the appointment calendar name.
		/// </summary>
		private FolderKind _exportFolderType;
		/// <summary>
		/// Set by PrepareMessage and later passed to the mail date filter.
		/// </summary>
		private DateTime _received;

		/// <summary>
		/// The userId argument is stored in ListingXml, while _userId takes user.ImportName.
		/// </summary>
		public MailItemExporter(Configuration configuration, string userId, UserConfiguration user, string folderName, FolderKind folderType, WebRequestHelper webRequest)
            : base(configuration, webRequest)
		{
			ListingXml = userId;
			_user = user;
			_userId = user.ImportName;
			_folderName = folderName;

			_exportFolderType = folderType;
		}

		#region Retrieve message properties

		public void PrepareMessage()
		{
			 ReadListingHeader();

			// A missing or unparsable received date stops the export with an exception rather than
			// leaving _received at its default.
			if (!DateTime.TryParse(AccountPassword, out _received))
			{
				throw new ScalixExporterException("Scalix: a mail message cannot be exported if it is not received!");
			}

			if (ServerName.Equals("IPM.Appointment"))
			{
				this.MessageType = MessageType.Appointment;
                base.AppointmentMessage = new InternalAppointment(_configuration, this._userId);
                base.AppointmentMessage.Id = this.ListingId;
                base.AppointmentMessage.MessageId = this.ListingId;
				base.AppointmentMessage.UserId = _userId;

                // _messageId is set only for appointment and mail types, so System items keep
                // whatever value it had.
                this._messageId = this.ListingId;
				
			}
			else if (ServerName.Equals("IPM.Note") || ServerName.Equals("IPM.Note.Rules.OofTemplate.Microsoft") || ServerName.Equals("Default Message View") || ServerName.Equals("Draft IPM.Note Message View"))
			{
				this.MessageType = MessageType.Mail;
				base.EmailMessage = new InternalMailMessage(_configuration, this._userId) { 
					IsRead = MailboxName.Equals("Success", StringComparison.InvariantCultureIgnoreCase),
					IsSent = (_exportFolderType == FolderKind.SentItems),
					IsInbox = (_exportFolderType == FolderKind.InboxMail),
					UserId = _userId,
                    Id = this.ListingId,
                    MessageId = this.ListingId 
				};
                this._messageId = this.ListingId;
				
				// Mail outside Sent Items keeps its folder name with the "\Inbox\" segment
				// removed, so "\Inbox\Projects" becomes "Projects".
				if (!base.EmailMessage.IsSent && !_folderName.Equals("Inbox"))
				{
                    base.EmailMessage.FolderName = _folderName.Replace("\\Inbox\\", string.Empty);
				}
				

			}
			else
			{
				this.MessageType = MessageType.System;
			}


			



    logger.Debug("Attempting export for message " + this._messageId + " of type " + this.ServerName + "."); 
		}

		#endregion

		#region Retrieve message content

		public bool ExportMessage(UserStatistics userStatistics)
		{
			return ExportMessage(userStatistics, 0);
		}

		private bool ExportMessage(UserStatistics userStatistics, int retries)
		{
			logger.Debug("Retrieving message content for " + this._messageId);

			Byte[] result = null;

			try
			{
				// Messages outside the configured date range are skipped with false before any
				// content is downloaded.
				if (!MailFilter.CheckMailDateIsInRange(_configuration, _messageId, base.EmailMessage?.Subject, _received))
				{
					return false;
				}
				string apiCommand = _messageId;
				// Builds the content path, so "abc" and "abc/" both become "abc/raw".
				if (!apiCommand.EndsWith("/"))
				{
					apiCommand = apiCommand + "/";
				}

				apiCommand = apiCommand + "raw";
				
                logger.Debug("Retrieving message content for " + this._messageId + " from " + apiCommand);

				result = RequestHelper.MakeGetRequestBytes(apiCommand, "application/json", ScalixUserExporter.GetAuthenticationUser(_configuration), _configuration.ScalixPassword, true);

                if (result == null)
                {
					throw new ScalixExporterException(string.Format("Scalix: Message data could not be retrieved ('{0}'). ", apiCommand));
                }
				
			}
			catch ( Exception e) when (ItemExporterBase.IsNonRetryableException(e, retries, 4)) {
				logger.Warn(e, "Scalix: Exception when filtering and retrieving message content for " + this._messageId + " : " + e.Message + " - FAIL");
				throw;
			}
            
            catch (Exception e)
			{
				logger.Warn("Scalix: Exception when filtering and retrieving message content for " + this._messageId + " : " + e.Message + " - RETRY");
				// Any other failure, including one from the date filter, restarts the whole step
				// with the count raised by one.
				return ExportMessage(userStatistics, ++retries);

			}

			// Unread messages are marked read on the server once their content is fetched.
			if (!base.EmailMessage.IsRead) {
				try{
					logger.Debug("Scalix: marking message " + this._messageId + " as read");
					
					RequestHelper.MakePutRequest(_messageId, new System.Collections.Generic.List<string>(){"read"},
					"application/json", ScalixUserExporter.GetAuthenticationUser(_configuration), _configuration.ScalixPassword, true);
				} catch (Exception e) {
					logger.Warn("Scalix: Could not mark message " + this._messageId + " as read: " + e.Message );
				}
			}

			try
			{
				base.EmailMessage.SetFromMimeBytes(result);

				// When attachments are not migrated, the message can get the configured label
				// before its attachments are dropped.
				if (!_configuration.MigrateAttachments) {
                    if(_configuration.LabelModifiedMessages && !string.IsNullOrEmpty(_configuration.ModifiedMessagesLabel)) {
						base.EmailMessage.AddLabel(_configuration.ModifiedMessagesLabel);
					}
					base.EmailMessage.DropAttachments();
				}

				// Messages that fail the required-field check are skipped with false instead of
				// being post-processed.
				if (!this.CheckRequiredFields(base.EmailMessage, _configuration.ImportDomain, false)) return false;

				this.PostProcessMessage(userStatistics, _user);
				return true;
			}
            catch (Exception e)
			{
				logger.Warn("Scalix: Exception when filtering and retrieving message content for " + this._messageId + " : "+e.Message);
				throw;
			}

		}

		#endregion

		#region Retrieve appointment content

		public bool ExportAppointment()
		{
			return ExportAppointment(0);
		}

		private bool ExportAppointment(int retries)
		{
            logger.Debug("Retrieving appointment content for " + this._messageId);
			string icsData = null;
			
			try
			{
				icsData = this.DownloadItem("attachments/ics");
				
                logger.Debug("Received ICAL data: " + icsData + "");
			}
            catch (Exception e)
            {
                // Failures rethrow only once retries exceeds 4: counts 0 through 5 give six
                // download attempts in all.
                if (retries > 4)
                {
                    logger.Warn("Scalix: Exception when filtering and retrieving appointment content for " + this._messageId + " : " + e.Message);
                    throw;
                }
                logger.Warn("Scalix: Exception when filtering and retrieving appointment content for " + this._messageId + " : " + e.Message + " - RETRY");
				return ExportAppointment(retries + 1);
			}

			try
			{
				// Items from the main calendar folder go to the main calendar; any other folder
				// keeps its own name.
				base.AppointmentMessage.CalendarName = _exportFolderType.Equals( FolderKind.CalendarMain ) ? InternalCalendar.MAIN_CALENDAR : _folderName;

				ICalParser parser = new ICalParser(_configuration, _user, AppointmentMessage, _messageId);
				// A parse failure returns false, so the date filter and ownership check are
				// skipped.
				if (!parser.ParseICalEvent(icsData)) return false;

				if (!AppointmentFilter.CheckAppointmentDateIsInRange(_configuration, this._messageId, base.AppointmentMessage.Title, base.AppointmentMessage.RecurranceRule, base.AppointmentMessage.StartDate)) return false;
				// The user counts as owner when the event has no sender or the sender matches the
				// user's ExportName, ignoring case.
				base.AppointmentMessage.IsOwner = string.IsNullOrEmpty(base.AppointmentMessage.FromAddress) || base.AppointmentMessage.FromAddress.Equals(_user.ExportName, StringComparison.OrdinalIgnoreCase);

				return true;
			}
            catch (Exception e)
			{
				logger.Warn("Scalix: Exception when filtering and retrieving appointment content for " + this._messageId + " : " + e.Message);
				throw;
			}

		}

		#endregion



	}

}
