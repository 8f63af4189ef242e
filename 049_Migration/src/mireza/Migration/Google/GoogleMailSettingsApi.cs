/*
 * Reads and changes one user's Gmail settings through the Gmail API: labels, filters,
 * auto-forwarding, POP, IMAP, vacation replies, signature and delegates. Each public method first
 * turns the user name into an email address with GoogleAddressUtil. It then gets a Gmail service
 * for that address from the factory, builds the request body and runs the request through
 * ExecuteWithRetry. The only state the methods share is the data set in the constructor, so they
 * need no order of calls. UpdateForwarding is the one method that makes two requests in a fixed
 * order.
 */
using System.Collections.Generic;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using Google.Apis.Gmail.v1;
using Google.Apis.Gmail.v1.Data;
using Delegate = Google.Apis.Gmail.v1.Data.Delegate;

namespace mireza.Migration.Google
{
    public class GoogleMailSettingsApi
    {
        /// <summary>
        /// isExport and direction hold the same choice in two forms: the bool goes to the service
        /// factory and the Direction goes to address resolution.
        /// </summary>
        private readonly bool isExport;
        private readonly GoogleServiceFactory googleService;
        private readonly Core.Configuration configuration;
        private readonly Direction direction;

        public GoogleMailSettingsApi(bool export, Core.Configuration configuration)
        {
            this.isExport = export;
            // true maps to Direction.Export and false to Direction.Import; no other value is
            // possible.
            this.direction = export ? Direction.Export : Direction.Import;
            this.configuration = configuration;
            // One factory is built per instance and reused by every method, so every method
            // resolves services with the same configuration.
            this.googleService = new GoogleServiceFactory(configuration);
        }

        public void CreateLabel(string userName, string label)
        {
            // Only Name is set on the new label, and nothing is returned, so a caller needing the
            // new label's id must look it up with RetrieveLabels.
            var userEmail = GoogleAddressUtil.GetEmail(userName, this.configuration, this.direction);

            var service = this.googleService.GmailSettings(userEmail, this.isExport);

            var createlabel = new Label
            {
                Name = label
            };
            service.Users.Labels.Create(createlabel, userEmail).ExecuteWithRetry(this.configuration, null,
                ReturnBehaviour.Default, null, -1, false, ScopeMessageType.Mail);
        }

        public IList<Label> RetrieveLabels(string userName)
        {
            var userEmail = GoogleAddressUtil.GetEmail(userName, this.configuration, this.direction);

            var service = this.googleService.GmailSettings(userEmail, this.isExport);

            // The ?. makes the result null, not an exception, when the executed request returns
            // null.
            return service.Users.Labels.List(userEmail).ExecuteWithRetry(this.configuration, null,
                ReturnBehaviour.Default, null, -1, false, ScopeMessageType.Mail)?.Labels;
        }

        public Filter CreateFilter(string userName, string from, string to, string subject, string hasTheWords,
            string doesNotHaveTheWords, bool? hasAttachment, string labelId, bool shouldMarkAsRead, bool shouldArchive)
        {
            // A call with exactly these ten arguments binds to this overload and not the longer
            // one, because C# prefers the candidate that fills no optional parameters; trash,
            // never-spam and star are passed as false, and mark-important keeps its default of
            // false.
            return this.CreateFilter(userName, from, to, subject, hasTheWords, doesNotHaveTheWords, hasAttachment,
                labelId, shouldMarkAsRead, shouldArchive, false, false, false);
        }

        public Filter CreateFilter(string userName, string from, string to, string subject, string hasTheWords,
            string doesNotHaveTheWords, bool? hasAttachment, string labelId, bool shouldMarkAsRead = false, bool shouldArchive = false,
            bool shouldTrash = false, bool shouldNeverMarkAsSpam = false, bool shouldStar = false, bool shouldMarkImportant = false)
        {
            var userEmail = GoogleAddressUtil.GetEmail(userName, this.configuration, this.direction);

            var service = this.googleService.GmailSettings(userEmail, this.isExport);

            // The Gmail "has the words" text maps to Query and "doesn't have" maps to
            // NegatedQuery; null criteria stay null.
            var filter = new Filter {Criteria = new FilterCriteria {From = from, To = to, Subject = subject, Query = hasTheWords, NegatedQuery = doesNotHaveTheWords, HasAttachment = hasAttachment}, Action = new FilterAction()};

            // Flags become label changes: for example labelId "X" with shouldMarkAsRead and
            // shouldArchive gives AddLabelIds ["X"] and RemoveLabelIds ["UNREAD","INBOX"]. With no
            // flags and an empty labelId, both lists are empty.
            var addlabels = new List<string>();
            var removelabels = new List<string>();
            // labelId could be a system label or a custom label
            if (!string.IsNullOrEmpty(labelId))
                addlabels.Add(labelId);

            if (shouldTrash)
                addlabels.Add("TRASH");
            if (shouldStar)
                addlabels.Add("STARRED");
            if (shouldMarkImportant)
                addlabels.Add("IMPORTANT");

            if (shouldMarkAsRead)
                removelabels.Add("UNREAD");

            if (shouldArchive)
                removelabels.Add("INBOX");
            if (shouldNeverMarkAsSpam)
                removelabels.Add("SPAM");

            // Both lists are assigned even when empty, so the action always carries two lists,
            // never null.
            filter.Action.AddLabelIds = addlabels;
            filter.Action.RemoveLabelIds = removelabels;

            return service.Users.Settings.Filters.Create(filter, userEmail).ExecuteWithRetry(this.configuration, null,
                ReturnBehaviour.Default, null, -1, false, ScopeMessageType.Mail);
        }

        public AutoForwarding UpdateForwarding(string userName, bool? enable, string forwardTo, string action)
        {
            var userEmail = GoogleAddressUtil.GetEmail(userName, this.configuration, this.direction);

            // The third argument true is also passed by AddDelegate; the other methods call
            // GmailSettings with two arguments.
            var service = this.googleService?.GmailSettings(userEmail, this.isExport, true);

            var forwarding = new AutoForwarding { Enabled = enable, };
            // A null or false enable sends only Enabled, leaving the address and disposition
            // unset.
            if (enable.HasValue && enable.Value)
            {
                forwarding.EmailAddress = forwardTo;
                forwarding.Disposition = action;
                var verifyforwarding = new ForwardingAddress { ForwardingEmail = forwardTo };
                // The forwarding address is registered before the auto-forwarding update, so the
                // address exists when the setting points at it. This request runs with Execute,
                // not ExecuteWithRetry, so a failure here is not retried and stops the method
                // before the update.
                service.Users.Settings.ForwardingAddresses.Create(verifyforwarding, userEmail)?.Execute();
            }

            return service.Users.Settings.UpdateAutoForwarding(forwarding, userEmail)
                .ExecuteWithRetry(config: this.configuration);
        }

        public AutoForwarding RetrieveForwarding(string userName)
        {
            var userEmail = GoogleAddressUtil.GetEmail(userName, this.configuration, this.direction);

            var service = this.googleService.GmailSettings(userEmail, this.isExport);

            return service.Users.Settings.GetAutoForwarding(userEmail)
                .ExecuteWithRetry(config: this.configuration);
        }

        public PopSettings UpdatePop(string userName, string disposition, string accessWindow)
        {
            var userEmail = GoogleAddressUtil.GetEmail(userName, this.configuration, this.direction);

            var service = this.googleService.GmailSettings(userEmail, this.isExport);

            // Disposition and access window are passed through as given; no value is checked here.
            var pop = new PopSettings {Disposition = disposition, AccessWindow = accessWindow};
            return service.Users.Settings.UpdatePop(pop, userEmail)
                .ExecuteWithRetry(config: this.configuration);
        }

        public PopSettings RetrievePop(string userName)
        {
            var userEmail = GoogleAddressUtil.GetEmail(userName, this.configuration, this.direction);

            var service = this.googleService.GmailSettings(userEmail, this.isExport);

            return service.Users.Settings.GetPop(userEmail).ExecuteWithRetry(config: this.configuration);
        }

        public ImapSettings UpdateImap(string userName, bool? enable, bool? autoExpunge, string expungeBehaviour,
            int? maxFolderSize)
        {
            var userEmail = GoogleAddressUtil.GetEmail(userName, this.configuration, this.direction);

            var service = this.googleService.GmailSettings(userEmail, this.isExport);

            // Nullable values that are left null stay unset in the body, so a caller can change
            // some IMAP fields and pass null for the others.
            var imap = new ImapSettings
            {
                Enabled = enable,
                AutoExpunge = autoExpunge,
                ExpungeBehavior = expungeBehaviour,
                MaxFolderSize = maxFolderSize
            };
            return service.Users.Settings.UpdateImap(imap, userEmail)
                .ExecuteWithRetry(config: this.configuration);
        }

        public ImapSettings RetrieveImap(string userName)
        {
            var userEmail = GoogleAddressUtil.GetEmail(userName, this.configuration, this.direction);

            var service = this.googleService.GmailSettings(userEmail, this.isExport);

            return service.Users.Settings.GetImap(userEmail)
                .ExecuteWithRetry(config: this.configuration);
        }

        public void UpdateVacation(string userName, bool? enable, string subject, string message, string messageHtml,
            bool? contactsOnly, bool? domainOnly, long? startDate, long? endDate)
        {
            var userEmail = GoogleAddressUtil.GetEmail(userName, this.configuration, this.direction);

            var service = this.googleService.GmailSettings(userEmail, this.isExport);

            // An empty message or HTML body is turned into null, so an empty string is never sent
            // as a body; a null argument stays null. Start and end times pass through unchanged.
            var vacation = new VacationSettings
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
            service.Users.Settings.UpdateVacation(vacation, userEmail).ExecuteWithRetry(this.configuration);
        }

        public VacationSettings RetrieveVacation(string userName)
        {
            var userEmail = GoogleAddressUtil.GetEmail(userName, this.configuration, this.direction);

            var service = this.googleService.GmailSettings(userEmail, this.isExport);

            return service.Users.Settings.GetVacation(userEmail).ExecuteWithRetry(this.configuration);
        }

        public SendAs UpdateSignature(string userName, string signature)
        {
            var userEmail = GoogleAddressUtil.GetEmail(userName, this.configuration, this.direction);

            var service = this.googleService.GmailSettings(userEmail, this.isExport);

            var sendas = new SendAs {Signature = signature};
            // The send-as id is the user's own address, so this sets the signature of the user's
            // primary address and not of any alias.
            return service.Users.Settings.SendAs.Update(sendas, userEmail, userEmail)
                .ExecuteWithRetry(this.configuration);
        }

        public SendAs RetrieveSignature(string userName)
        {
            var userEmail = GoogleAddressUtil.GetEmail(userName, this.configuration, this.direction);

            var service = this.googleService.GmailSettings(userEmail, this.isExport);

            return service.Users.Settings.SendAs.Get(userEmail, userEmail)
                .ExecuteWithRetry(this.configuration);
        }

        public IList<Delegate> GetDelegates(string userName)
        {
            var userEmail = GoogleAddressUtil.GetEmail(userName, this.configuration, this.isExport);

            var service = this.googleService.GmailSettings(userEmail, this.isExport);

            // As in RetrieveLabels, ?.Delegates returns null when the executed request returns
            // null.
            var request = service.Users.Settings.Delegates.List(userEmail);
            return request.ExecuteWithRetry(this.configuration)?.Delegates;
        }

        public void AddDelegate(string userName, string delegateEmail)
        {
            var userEmail = GoogleAddressUtil.GetEmail(userName, this.configuration, this.isExport);

            var service = this.googleService.GmailSettings(userEmail, this.isExport, true);

            var delegateObject = new Delegate {DelegateEmail = delegateEmail};
            // Only DelegateEmail is set, and nothing is returned to the caller.
            service.Users.Settings.Delegates.Create(delegateObject, userEmail).ExecuteWithRetry(this.configuration);
        }
    }
}
