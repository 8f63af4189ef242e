namespace mireza.Migration.Google
{
    /// <summary>
    /// Texts of the Google connector: log and status messages, the ids under which user settings are
    /// recorded ("{0}" = the user's address), and the Gmail label, folder and header names it matches.
    /// </summary>
    internal static class Resources
    {
        // Retry handling (GoogleErrorHandler); {0} = the Google error text.
        internal const string RetryingExceptionFromGoogle = "Retrying after Google error: {0}";
        internal const string NonRetryingExceptionHandle = "Google error not retried: {0}";
        internal const string HandleException = "Handling Google error: {0}";

        // User settings (HandleAuxiliaryImport): logger name, setting ids ({0} = user), setting names.
        internal const string CalendarSettingsHandle = "HandleAuxiliaryImport";
        internal const string EmailHandleSignature = "{0}/settings/signature";
        internal const string EmailHandleVacation = "{0}/settings/vacation";
        internal const string EmailHandleImap = "{0}/settings/imap";
        internal const string EmailHandlePop = "{0}/settings/pop";
        internal const string EmailHandleForwarding = "{0}/settings/forwarding";
        internal const string EmailHandleDelegate = "{0}/settings/delegates";
        internal const string EmailHandleNicknames = "{0}/settings/nicknames";
        internal const string MigrationUserSignature = "Signature";
        internal const string MigrationUserVacation = "Vacation responder";
        internal const string MigrationUserImap = "IMAP settings";
        internal const string MigrationUserPop = "POP settings";
        internal const string MigrationUserForwarding = "Forwarding";
        internal const string MigrationUserDelegate = "Delegates";
        internal const string MigrationUserNicknames = "Nicknames";
        internal const string MigrationDebugCheckExist = "Checking migration history for {0}";
        internal const string MigrationHistoryFound = "Migration history found for {0}; skipped";
        internal const string NoteAlreadyMigrated = "Already migrated";
        internal const string ItemMigrated = "{0} migrated";
        internal const string MigrationItemFailed = "{0} failed: {1}";
        internal const string EmailAuxilliaryHandleInfo = "Migrating {0}";
        internal const string EmailNoSetting = "No {0} to migrate";
        internal const string AuxMigrationFailed = "{0} failed for {1}";
        internal const string MigrationAuxFailed = "Setting migration failed: ";
        internal const string EmailAuxilliaryUnknown = "unknown";

        // Mail import (GMailMessage); {0} = date, {1} = subject.
        internal const string LogImportMailDetailMessage = "{0} {1}";
        internal const string MailMessageArchiveLabel = "Archive";
        internal const string MessageCategoryLabelPrefix = "CATEGORY_";

        // Calendars (GoogleCalendarImporter, AppointmentExporter).
        internal const string GoogleCalendarCreateUpdateMessage = "Creating calendars";
        internal const string GoogleCalendarCreationErrorMessage = "Calendar could not be created: {0}";
        internal const string ErrorNoGoogleResourceCalendarIdFound = "No Google resource calendar id found";
        internal const string GoogleImportStopMessage = "Import stopped";
        internal const string AppointmentQuotaExceedsStatus = "Quota exceeded";
        internal const string AppointmentQuotaExceedsMessage = "Calendar quota exceeded for the appointment of {0}: {1}";
        internal const string GoogleCalendarAppointmentMigrationSuccess = "Success";
        internal const string GoogleCalendarMigrationBatchException = "Calendar batch failed";
        internal const string AppointmentMessageHasTooManyAttachmentsErrorFormat = "Appointment has {0} attachments of {1} bytes; at most {2} bytes are allowed";

        // Vault: the state of a closed matter as the Vault API names it.
        internal const string MatterCloseState = "CLOSED";

        // Calendar and mail export of the older exporter (GMailItemExporter).
        internal const string ExportingCalenderMessageIdLogMessage = "Exporting calendar item ";
        internal const string IgnoringRecurranceExceptionMessage = "Ignoring recurrence exception ";
        internal const string IgnoringUnspecifiedFromAddressLogMessage = "Ignoring item without organizer ";
        internal const string ExceptionMessage = " exception: ";
        internal const string RetryMessage = "; retrying";
        internal const string ExceptionTerminatingOperation = "; operation stopped";
        internal const string ExportingMailMessage = "Exporting mail ";
        internal const string Cancelled = "cancelled";
        internal const string ExDate = "EXDATE";
        internal const string Exrule = "EXRULE";
        internal const string Seen = "X-Seen";
        internal const string True = "true";
        internal const string Flagged = "\\Flagged";
        internal const string GmailInboxFolderName = "INBOX";
        internal const string GmailDraftFolderName = "[Gmail]/Drafts";
        internal const string GmailSentFolderName = "[Gmail]/Sent Mail";
        internal const string GmailTrashFolderName = "[Gmail]/Trash";
        internal const string XGmailProcessed = "X-Gmail-Processed";
        internal const string XGmailItemId = "X-Gmail-Item-Id";
        internal const string XGmailHistoryId = "X-Gmail-History-Id";
        internal const string XGmailThreadId = "X-Gmail-Thread-Id";
        internal const string XGmailMessage = "X-Gmail-Message";
        internal const string XGmailMessageId = "X-Gmail-Message-Id";
        internal const string XGmailModifyHash = "X-Gmail-Modify-Hash";
        internal const string XGmailLabels = "X-Gmail-Labels";
        internal const string GmailUnreadLabel = "UNREAD";
        internal const string GmailDraftLabel = "DRAFT";
        internal const string GmailStarredLabel = "STARRED";
        internal const string GmailInboxLabel = "INBOX";
        internal const string GmailSentLabel = "SENT";
        internal const string GmailTrashLabel = "TRASH";
    }

    /// <summary>
    /// Texts of the Drive lock that the Google connector takes through a calendar event.
    /// </summary>
    internal static class GoogleResources
    {
        internal const string GoogleCalendarLocktManager_GetPlatformLock_Unable_to_create_calendar_event_using_mail_service_account___0___after__1__retries =
            "Unable to create the lock calendar event using mail service account {0} after {1} retries";

        internal const string GoogleCalendarLocktManager_GetPlatformLock_Error_creating_google_calendar_lock_ = "Error creating Google calendar lock: ";
    }
}
