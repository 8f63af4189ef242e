/*
 * Lazily lists one user's contacts from the contact-class folders it was given, paging each folder
 * 200 items at a time with all contact properties and no date filter. Each Contact becomes a scan
 * item holding its names, first email slot and picture and attachment flags. A failed page request
 * is logged and tracked against the user, and the scan continues with the next folder.
 * Cancellation is checked before the scan and before each page request.
 */
using mireza.Migration.Core.EnvironmentScan.MailScan.Contacts;
using MelveVia.Grpc.Common.Models;
using Independentsoft.Exchange;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Folders = mireza.Migration.ExchangeWS.EnvironmentScan.MailScan.Folders;
using ServiceResolver = mireza.Migration.ExchangeWS.ServiceResolver;

namespace mireza.Migration.ExchangeWS.EnvironmentScan.MailScan.Contacts
{
    public class ExchangeContactDiscoveryService : IExchangeContactDiscoveryService
    {
        private static readonly Logger TraceLogger = LogManager.GetLogger(nameof(ExchangeContactDiscoveryService));
        private readonly ItemToScan _user;
        private readonly ServiceResolver.IAuthenticatedService _service;
        private readonly IList<Folders.ExchangeScanFolder> _folders;
        private readonly Core.EnvironmentScan.MailScan.IUserErrorTracker _errorTracker;

        public ExchangeContactDiscoveryService(ItemToScan user, ServiceResolver.IAuthenticatedService service,
            IList<Folders.ExchangeScanFolder> folders, Core.EnvironmentScan.MailScan.IUserErrorTracker errorTracker)
        {
            _user = user ?? throw new ArgumentNullException(nameof(user));
            _service = service ?? throw new ArgumentNullException(nameof(service));
            // Only contact-class folders are kept, copied once at construction. A null list throws
            // immediately.
            _folders = folders?.Where(v => v.Class == Folders.ExchangeFolderClass.Contact).ToList() ??
                       throw new ArgumentNullException(nameof(folders));
            _errorTracker = errorTracker ?? throw new ArgumentNullException(nameof(errorTracker));
        }

        public IEnumerable<ContactScanItem> Find()
        {
            return Find(CancellationToken.None);
        }

        public IEnumerable<ContactScanItem> Find(CancellationToken cancellationToken)
        {
            // Because Find is an iterator, this check runs on the first MoveNext, not when Find is
            // called. Cancelling throws OperationCanceledException to the enumerating caller.
            cancellationToken.ThrowIfCancellationRequested();
            if (!_folders.Any())
            {
                TraceLogger.Debug($"No Contact Folders to search for user {@_user}.");
                yield break;
            }

            foreach (var f in _folders)
            {
                var foundAll = false;
                var pageView = new IndexedPageView { MaxEntriesReturned = 200 };
                do
                {
                    // Checked before every page request, so a cancelled scan stops between pages.
                    // Items from earlier pages have already been yielded.
                    cancellationToken.ThrowIfCancellationRequested();
                    // Declared outside the try because yield return is not allowed inside a try
                    // with a catch.
                    FindItemResponse response;
                    try
                    {
                        TraceLogger.Debug($"Getting {pageView.MaxEntriesReturned} Contact Items from {f.Name}.");
                        var folderId = new FolderId(f.Id);
                        // No restriction is passed, so every item in the folder is returned page
                        // by page.
                        response = _service.FindItem(folderId, ContactPropertyPath.AllPropertyPaths, pageView);
                        TraceLogger.Debug(
                            $"Found {response.Items.Count} Contact Items in {f.Name} from {pageView.Offset}.");
                    }
                    catch (Exception ex)
                    {
                        var message = $"Failed getting Contact Items for {f} from {pageView.Offset}";
                        TraceLogger.Error(ex, message);
                        _errorTracker.TrackError(_user, message);
                        // This stops only this folder's paging. The foreach goes on to the
                        // remaining folders.
                        break;
                    }

                    for (var index = 0; index < response.Items.Count; index++)
                    {
                        var result = ConvertResultToContactItem(response.Items[index], f);
                        if (result is null) continue;
                        yield return result;
                    }

                    // Paging ends when the server marks the last item or sends an empty page. The
                    // empty-page case keeps a stalled offset from looping forever.
                    foundAll = response.IncludesLastItemInRange ||
                               response.Items.Count == 0;
                    pageView.Offset = response.IndexedPagingOffset;
                    response = null;
                } while (!foundAll);
            }
        }

        private ContactScanItem ConvertResultToContactItem(Item v, Folders.ExchangeScanFolder f)
        {
            // Items that are not Contact objects are skipped silently, with no log entry.
            if (!(v is Contact contact))
                return null;

            // Only the Email1 address and display name are copied, so other email slots on the
            // contact are not reflected in the scan item.
            return new ContactScanItem
            {
                Surname = contact.Surname,
                Forenames = contact.GivenName,
                EmailAddress = contact.Email1Address,
                EmailDisplayName = contact.Email1DisplayName,
                HasPicture = contact.HasPicture,
                HasAttachments = contact.HasAttachments
            };
        }
    }
}
