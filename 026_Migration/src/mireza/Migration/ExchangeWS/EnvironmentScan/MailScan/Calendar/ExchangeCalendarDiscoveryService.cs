/*
 * Lazily lists one user's calendar appointments, within the configured date range, from the
 * calendar-class folders it was given. Each folder is paged 200 items at a time. Each page's items
 * are turned into scan items, and anything that is not a calendar-class Appointment is dropped. If
 * a page request fails, the error is logged and tracked against the user, and the scan moves on to
 * the next folder. Items already yielded are kept.
 */
using mireza.Migration.Core.EnvironmentScan.MailScan.Calendar;
using MelveVia.Grpc.Common.Models;
using Independentsoft.Exchange;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Folders = mireza.Migration.ExchangeWS.EnvironmentScan.MailScan.Folders;
using ServiceResolver = mireza.Migration.ExchangeWS.ServiceResolver;

namespace mireza.Migration.ExchangeWS.EnvironmentScan.MailScan.Calendar
{
    public class ExchangeCalendarDiscoveryService : IExchangeCalendarDiscoveryService
    {
        private static readonly Logger TraceLogger = LogManager.GetLogger(nameof(ExchangeCalendarDiscoveryService));
        private readonly ItemToScan _user;
        private readonly Core.Configuration _configuration;
        private readonly ServiceResolver.IAuthenticatedService _service;
        private readonly IList<Folders.ExchangeScanFolder> _folders;
        private readonly Core.EnvironmentScan.MailScan.IUserErrorTracker _errorTracker;

        public ExchangeCalendarDiscoveryService(ItemToScan user, Core.Configuration configuration,
            ServiceResolver.IAuthenticatedService service,
            IList<Folders.ExchangeScanFolder> folders, Core.EnvironmentScan.MailScan.IUserErrorTracker errorTracker)
        {
            _user = user ?? throw new ArgumentNullException(nameof(user));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _service = service ?? throw new ArgumentNullException(nameof(service));
            // Folders are filtered to the calendar class and copied once at construction. A null
            // list throws here, not during enumeration.
            _folders = folders?.Where(v => v.Class == Folders.ExchangeFolderClass.Calendar).ToList() ??
                       throw new ArgumentNullException(nameof(folders));
            _errorTracker = errorTracker ?? throw new ArgumentNullException(nameof(errorTracker));
        }

        public IEnumerable<CalendarScanItem> Find()
        {
            return Find(CancellationToken.None);
        }

        /// <summary>
        /// Because this is an iterator, no request is made until the caller enumerates. The token
        /// passed in is not checked anywhere in the loop.
        /// </summary>
        public IEnumerable<CalendarScanItem> Find(CancellationToken cancellationToken)
        {
            if (!_folders.Any())
            {
                TraceLogger.Debug($"No Calendar Folders to search for user {@_user}.");
                yield break;
            }

            foreach (var f in _folders)
            {
                var foundAll = false;
                var pageView = new IndexedPageView {MaxEntriesReturned = 200};
                do
                {
                    // The response is declared outside the try because C# forbids yield return
                    // inside a try that has a catch. The items are yielded after the block
                    // instead.
                    FindItemResponse response;
                    try
                    {
                        TraceLogger.Debug($"Getting {pageView.MaxEntriesReturned} Calendar Items from {f.Name}.");
                        var folderId = new FolderId(f.Id);
                        // The restriction keeps only appointments with StartTime at or after
                        // AppointmentsFromDate and EndTime at or before AppointmentsToDate.
                        response = _service.FindItem(folderId, PropertyPathSets.GetAppointmentSummaryProperties(),
                            _configuration.ToCalendarRestriction(),
                            pageView);
                        TraceLogger.Debug(
                            $"Found {response.Items.Count} Calendar Items in {f.Name} from {pageView.Offset}.");
                    }
                    catch (Exception ex)
                    {
                        var message = $"Failed getting Calendar Items for {f} from {pageView.Offset}";
                        TraceLogger.Error(ex, message);
                        _errorTracker.TrackError(_user, message);
                        // This break leaves only the paging loop for this folder. The foreach
                        // continues with the next folder.
                        break;
                    }

                    for (var index = 0; index < response.Items.Count; index++)
                    {
                        var result = ConvertResultToCalendarItem(response.Items[index], f);
                        if (result is null) continue;
                        yield return result;
                    }

                    // Paging stops when the server reports the last item or returns an empty page.
                    // The empty-page check also prevents an endless loop if the offset never
                    // advances. For example, 450 items are read at offsets 0, 200 and 400, and the
                    // last page holds 50 items.
                    foundAll = response.IncludesLastItemInRange ||
                               response.Items.Count == 0;
                    pageView.Offset = response.IndexedPagingOffset;
                    response = null;
                } while (!foundAll);
            }
        }

        /// <summary>
        /// Returns null, which Find skips, for items that do not belong in the calendar scan.
        /// Otherwise it copies the appointment's times and flags.
        /// </summary>
        private CalendarScanItem ConvertResultToCalendarItem(Item v, Folders.ExchangeScanFolder f)
        {
            switch (v.ItemClass)
            {
                case MessageClass.Calendar:
                // Also accepts subclasses such as the calendar class followed by a dot and a
                // suffix, compared without regard to case.
                case var vv when vv.StartsWith(MessageClass.Calendar + '.', StringComparison.InvariantCultureIgnoreCase):
                    break;
                default:
                    TraceLogger.Warn($"Skipped Event ({v.Subject}) because is probably not a Calendar ({v.ItemClass})");
                    return null;
            }

            // Items that pass the class check but are not Appointment objects are dropped without
            // a warning.
            if (!(v is Appointment appointment))
                return null;

            // IsHistoric compares EndTime with the local DateTime.Now. IsPrivate is true only for
            // a folder named "Private", in any case.
            return new CalendarScanItem
            {
                StartTime = appointment.StartTime,
                EndTime = appointment.EndTime,
                IsHistoric = appointment.EndTime < DateTime.Now,
                IsOccurrence = appointment.InstanceType == InstanceType.Occurrence,
                IsRecurring = appointment.IsRecurring,
                IsMeeting = appointment.IsMeeting,
                IsPrivate = string.Equals(f.Name, @"Private", StringComparison.InvariantCultureIgnoreCase)
            };
        }
    }
}
