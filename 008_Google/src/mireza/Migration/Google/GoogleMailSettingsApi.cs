/*
 * Reads and changes one Gmail user's mail settings through the Gmail API, covering labels,
 * filters, auto-forwarding, POP, IMAP, vacation reply, signature and delegates. Each public method
 * turns the user name into an address with GoogleAddressUtil.GetEmail and gets a GmailService for
 * that address from the factory held by this object. It then sends one request, or up to three
 * when forwarding must first register its target address. The direction fixed in the constructor
 * is passed to GetEmail and decides which service-account credentials the factory uses.
 */
namespace mireza.Migration.Google
{
    using mireza.Migration.Core;
    using mireza.Migration.Core.Enums;
    using global::Google.Apis.Gmail.v1;
    using global::Google.Apis.Gmail.v1.Data;
    using System.Collections.Generic;
    using System.Linq;

    public class GoogleMailSettingsApi
    {
        private readonly bool _export;
        private readonly GoogleServiceFactory _factory;
        private readonly Configuration _settings;
        /// <summary>
        /// Direction derived from the export flag. Most methods hand it to
        /// GoogleAddressUtil.GetEmail, while the delegate methods pass the raw bool instead.
        /// </summary>
        private readonly Direction _exportSettings;

        public GoogleMailSettingsApi(bool export, string userId, Configuration configuration)
        {
            this._export = export;
            this._exportSettings = export ? Direction.Export : Direction.Import;
            this._settings = configuration;
            // One factory per instance, so services are cached across calls on this object but not
            // shared with other GoogleMailSettingsApi objects.
            this._factory = new GoogleServiceFactory(configuration);
        }

        public void CreateLabel(string userName, string label)
        {
            string gmailUserEmail = GoogleAddressUtil.GetEmail(userName, this._settings, this._exportSettings);
            GmailService service = this._factory.GmailSettings(gmailUserEmail, this._export);
            Label vLabel = new Label { Name = label };
            // The response, which carries the new label, is discarded, so a caller needing the
            // label's ID has to look it up through RetrieveLabels.
            service.Users.Labels.Create(vLabel, gmailUserEmail).ExecuteWithRetry(_settings, null, ReturnBehaviour.Default, null, -1, false, ScopeMessageType.Mail);
        }

        public IList<Label> RetrieveLabels(string userName)
        {
            string gmailUserEmail = GoogleAddressUtil.GetEmail(userName, this._settings, this._exportSettings);
            // Returns the Labels collection of the list response, not the response object itself.
            return this._factory.GmailSettings(gmailUserEmail, this._export)
                .Users.Labels.List(gmailUserEmail).ExecuteWithRetry(_settings, null, ReturnBehaviour.Default, null, -1, false, ScopeMessageType.Mail).Labels;
        }

        public Filter CreateFilter(string userName, string from, string to, string subject, string hasTheWords, string doesNotHaveTheWords, bool? hasAttachment, string labelId, bool shouldMarkAsRead, bool shouldArchive)
        {
            // Public entry point that fixes trash, markImportant and neverImportant to false, so
            // those actions cannot be requested from outside this class.
            return CreateFilter(userName, from, to, subject, hasTheWords, doesNotHaveTheWords, hasAttachment, labelId,
                shouldMarkAsRead, shouldArchive, false, false, false);
        }

        private Filter CreateFilter(string userName, string from, string to, string subject, string hasTheWords,
            string doesNotHaveTheWords, bool? hasAttachment, string labelId, bool shouldMarkAsRead, bool shouldArchive,
            bool trash, bool markImportant, bool neverImportant)
        {
            string gmailUserEmail = GoogleAddressUtil.GetEmail(userName, this._settings, this._exportSettings);
            GmailService service = this._factory.GmailSettings(gmailUserEmail, this._export);

            Filter filter = new Filter
            {
                Criteria = new FilterCriteria
                {
                    From = from,
                    To = to,
                    Subject = subject,
                    Query = hasTheWords,
                    NegatedQuery = doesNotHaveTheWords,
                    HasAttachment = hasAttachment
                },
                Action = new FilterAction()
            };

            // Filter actions are expressed as label changes, with Gmail system label IDs going
            // into an add or a remove list. Example: labelId "Label_5" with shouldMarkAsRead and
            // shouldArchive true gives AddLabelIds [Label_5] and RemoveLabelIds [UNREAD, INBOX].
            List<string> labelsToAdd = new List<string>();
            List<string> labelsToRemove = new List<string>();
            if (!string.IsNullOrEmpty(labelId))
            {
                labelsToAdd.Add(labelId);
            }
            if (trash)
            {
                // Adding the TRASH system label moves matching mail to the trash.
                labelsToAdd.Add("TRASH");
            }
            if (markImportant)
            {
                labelsToAdd.Add("IMPORTANT");
            }
            if (shouldMarkAsRead)
            {
                // Removing UNREAD marks matching mail as read, and removing INBOX below archives
                // it.
                labelsToRemove.Add("UNREAD");
            }
            if (shouldArchive)
            {
                labelsToRemove.Add("INBOX");
            }
            if (neverImportant)
            {
                // With markImportant and neverImportant both true, IMPORTANT ends up in both
                // lists.
                labelsToRemove.Add("IMPORTANT");
            }

            // Both lists are always assigned, so a null or empty labelId with no flags set sends
            // an action with two empty lists.
            filter.Action.AddLabelIds = labelsToAdd;
            filter.Action.RemoveLabelIds = labelsToRemove;

            // Returns the filter as created by the server. The label and filter requests pass
            // ScopeMessageType.Mail to ExecuteWithRetry, while the other settings calls use only
            // the configuration.
            return service.Users.Settings.Filters.Create(filter, gmailUserEmail).ExecuteWithRetry(_settings, null, ReturnBehaviour.Default, null, -1, false, ScopeMessageType.Mail);
        }

        public AutoForwarding UpdateForwarding(
            string userName,
            bool? enable,
            string forwardTo,
            string action)
        {
            string gmailUserEmail = GoogleAddressUtil.GetEmail(userName, this._settings, this._exportSettings);
            GmailService service = this._factory.GmailSettings(gmailUserEmail, this._export);

            // Only Enabled is set here. Address and disposition are added just when enable is
            // true, so disabling or passing null sends no address.
            AutoForwarding autoForwarding = new AutoForwarding
            {
                Enabled = enable
            };

            if (enable.HasValue && enable.Value)
            {
                autoForwarding.EmailAddress = forwardTo;
                autoForwarding.Disposition = action;

                //Add forwarding email address if it does not exist in account
                var fordingAddressRequest = service.Users.Settings.ForwardingAddresses.List(gmailUserEmail);
                // These two forwarding-address requests call Execute directly rather than the
                // ExecuteWithRetry helper used elsewhere.
                var forwardingAddressList = fordingAddressRequest.Execute();

                // The check is an exact, case-sensitive string comparison against the user's
                // registered forwarding addresses. A null list counts as none registered, and only
                // then is forwardTo created.
                if (forwardingAddressList.ForwardingAddresses == null ||
                    !forwardingAddressList.ForwardingAddresses.Any(forwardingAddress =>
                        forwardingAddress.ForwardingEmail == forwardTo
                    )
                )
                {
                    var forwardingAddress = new ForwardingAddress
                    {
                        ForwardingEmail = forwardTo
                    };
                    forwardingAddress = service.Users.Settings.ForwardingAddresses.Create(forwardingAddress, gmailUserEmail)
                        .Execute();
                }
            }

            // Order matters here: forwardTo is registered before the auto-forwarding update that
            // names it is sent.
            return service.Users.Settings.UpdateAutoForwarding(autoForwarding, gmailUserEmail).ExecuteWithRetry(this._settings);
        }

        public AutoForwarding RetrieveForwarding(string userName)
        {
            string gmailUserEmail = GoogleAddressUtil.GetEmail(userName, this._settings, this._exportSettings);
            return this._factory.GmailSettings(gmailUserEmail, this._export)
                .Users.Settings.GetAutoForwarding(gmailUserEmail).ExecuteWithRetry(this._settings);
        }

        public PopSettings UpdatePop(string userName, string disposition, string accessWindow)
        {
            string gmailUserEmail = GoogleAddressUtil.GetEmail(userName, this._settings, this._exportSettings);
            GmailService service = this._factory.GmailSettings(gmailUserEmail, this._export);
            // Disposition and access window are passed through as given strings, with no checking
            // done here.
            PopSettings settings = new PopSettings { Disposition = disposition, AccessWindow = accessWindow };
            return service.Users.Settings.UpdatePop(settings, gmailUserEmail).ExecuteWithRetry(this._settings);
        }

        public PopSettings RetrievePop(string userName)
        {
            string gmailUserEmail = GoogleAddressUtil.GetEmail(userName, this._settings, this._exportSettings);
            return this._factory.GmailSettings(gmailUserEmail, this._export)
                .Users.Settings.GetPop(gmailUserEmail).ExecuteWithRetry(this._settings);
        }

        public ImapSettings UpdateImap(string userName, bool? enable, bool? autoExpunge, string expungeBehaviour,
            int? maxFolderSize)
        {
            string gmailUserEmail = GoogleAddressUtil.GetEmail(userName, this._settings, this._exportSettings);
            GmailService service = this._factory.GmailSettings(gmailUserEmail, this._export);
            // Nullable arguments are copied as given, so a null leaves that field unset in the
            // request object.
            ImapSettings settings = new ImapSettings
            {
                Enabled = enable,
                AutoExpunge = autoExpunge,
                ExpungeBehavior = expungeBehaviour,
                MaxFolderSize = maxFolderSize
            };
            return service.Users.Settings.UpdateImap(settings, gmailUserEmail).ExecuteWithRetry(this._settings);
        }

        public ImapSettings RetrieveImap(string userName)
        {
            string gmailUserEmail = GoogleAddressUtil.GetEmail(userName, this._settings, this._exportSettings);
            return this._factory.GmailSettings(gmailUserEmail, this._export)
                .Users.Settings.GetImap(gmailUserEmail).ExecuteWithRetry(this._settings);
        }

        public void UpdateVacation(string userName, bool? enable, string subject, string message, string messageHtml, bool? contactsOnly,
            bool? domainOnly, long? startDate, long? endDate)
        {
            string gmailUserEmail = GoogleAddressUtil.GetEmail(userName, this._settings, this._exportSettings);
            GmailService service = this._factory.GmailSettings(gmailUserEmail, this._export);
            // An empty string for either body becomes null so that field is left unset, while
            // whitespace-only text is kept. Start and end times are passed through unchanged.
            VacationSettings settings = new VacationSettings
            {
                ResponseSubject = subject,
                EnableAutoReply = enable,
                RestrictToContacts = contactsOnly,
                RestrictToDomain = domainOnly,
                ResponseBodyHtml = messageHtml != string.Empty ? messageHtml : null,
                ResponseBodyPlainText = message != string.Empty ? message : null,
                StartTime = startDate,
                EndTime = endDate
            };
            service.Users.Settings.UpdateVacation(settings, gmailUserEmail).ExecuteWithRetry(this._settings);
        }

        public VacationSettings RetrieveVacation(string userName)
        {
            string gmailUserEmail = GoogleAddressUtil.GetEmail(userName, this._settings, this._exportSettings);
            return this._factory.GmailSettings(gmailUserEmail, this._export)
                .Users.Settings.GetVacation(gmailUserEmail).ExecuteWithRetry(this._settings);
        }

        public SendAs UpdateSignature(string userName, string signature)
        {
            string gmailUserEmail = GoogleAddressUtil.GetEmail(userName, this._settings, this._exportSettings);
            GmailService service = this._factory.GmailSettings(gmailUserEmail, this._export);
            SendAs settings = new SendAs { Signature = signature };
            // The send-as ID is the user's own address, so this targets the user's primary
            // address. Only Signature is set on the object sent.
            return service.Users.Settings.SendAs.Update(settings, gmailUserEmail, gmailUserEmail)
                .ExecuteWithRetry(this._settings);
        }

        public SendAs RetrieveSignature(string userName)
        {
            string gmailUserEmail = GoogleAddressUtil.GetEmail(userName, this._settings, this._exportSettings);
            return this._factory.GmailSettings(gmailUserEmail, this._export)
                .Users.Settings.SendAs.Get(gmailUserEmail, gmailUserEmail).ExecuteWithRetry(this._settings);
        }

        public IList<Delegate> GetDelegates(string userName)
        {
            // Resolves the address with the GetEmail overload that takes the bool export flag
            // instead of the Direction used elsewhere.
            string gmailUserEmail = GoogleAddressUtil.GetEmail(userName, this._settings, this._export);

            // Listing uses the service built with the sharing-scope flag false, while AddDelegate
            // uses true, so the two methods work through separate cached instances.
            return this._factory.GmailSettings(gmailUserEmail, this._export,
                false).Users.Settings.Delegates.List(gmailUserEmail).ExecuteWithRetry(this._settings).Delegates;
        }

        public void AddDelegate(string userName, string delegateEmail)
        {
            string gmailUserEmail = GoogleAddressUtil.GetEmail(userName, this._settings, this._export); 
            GmailService service = this._factory.GmailSettings(gmailUserEmail, this._export, true);
            Delegate newDelegate = new Delegate { DelegateEmail = delegateEmail };
            // Nothing is returned; the created delegate in the response is discarded.
            service.Users.Settings.Delegates.Create(newDelegate, gmailUserEmail).ExecuteWithRetry(this._settings);
        }
    }
}
