/*
 * Exports a user's calendars from a calendar server over HTTP. ProcessCalendars lists calendar
 * collection URLs through GetCalendars, and for each one ProcessCalendar reads the collection
 * listing, builds an InternalCalendar, fetches each .ics entry and hands its text to the
 * appointment processor, then saves the calendar. Failures are caught per calendar and per
 * appointment and recorded through the appointment processor, so one bad item does not stop the
 * rest. The constructor sets up the request helper with the calendar credentials and creates the
 * appointment processor only when a user is configured, so connection tests can build this class
 * with null user data.
 */
namespace mireza.Migration.Oracle.Communications
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;

    using mireza.Common;
    using mireza.Migration.Core;
    using mireza.Migration.Core.Interfaces;

    using NLog;

    public class OracleCommunicationsCalendarExporter : OracleCommunicationsBaseExporter
    {
        private static Logger _logger = LogManager.GetLogger("MireZa.OracleCommunicationsCalendarExporter");

        private IOracleCommunicationsAppointmentProcessor _appointmentProcessor;

        public OracleCommunicationsCalendarExporter(Configuration configuration, UserConfiguration userConfiguration, IUserStatistics statistics, IImportMonitor monitor)
            : base(configuration, userConfiguration, statistics, monitor)
        {
            this.InitWebRequestHelper(new OracleCommunicationsWebRequestHelper(configuration, this.Username, this.Password));

            // Connection tests pass a null user configuration, so UserId is null and no
            // appointment processor is created; only GetCalendars is usable then.
            if (this.UserId != null)
            {
                this.InitAppointmentProcessor(new OracleCommunicationsAppointmentProcessor(configuration, this._userConfiguration, this._userStatistics));
            }
        }

        private string GetCalendarCollectionUrl()
        {
            return this._configuration.OracleCommunicationsCalendarEndpoint + "calendars/all/";
        }

        protected override string Username => this._configuration.OracleCommunicationsCalendarUsername;

        protected override string Password => this._configuration.OracleCommunicationsCalendarPassword;

        public void InitAppointmentProcessor(IOracleCommunicationsAppointmentProcessor appointmentProcessor)
        {
            this._appointmentProcessor = appointmentProcessor;
        }

        public void ProcessCalendars()
        {
            try
            {
                // Passing null makes GetCalendars use the current user's email. A failure while
                // listing ends the whole loop, whereas failures inside ProcessCalendar are caught
                // per calendar.
                this.GetCalendars(null)?.ForEach(this.ProcessCalendar);
            }
            catch (Exception ex)
            {
                this._appointmentProcessor.SaveCalendarError(null, ex);
                _logger.Error(ex, "Failed to export calendars for user {0}. {1}", this.UserId);
            }

            // The monitor is notified even after a listing failure, with whatever statistics were
            // gathered.
            if (this._monitor != null)
            {
                this._monitor.ProcessCalendar(this._userStatistics);
            }
        }

        public List<string> GetCalendars(string userEmail)
        {
            string payLoad = StringResources.GetText(1213402659);
            string contentType = "application/xml";
            string method = "GET";
            // The URL is the endpoint, then calendars/all/, then the email and a trailing slash;
            // an explicit userEmail overrides the user's own address, which the calendar
            // connection test relies on.
            var response = this.Execute("get calendar collection", this.GetCalendarCollectionUrl() + (userEmail ?? this.UserEmail) + "/", method, contentType, payLoad);

            var doc = new XmlDocument();
            doc.LoadXml(response);

            // Only href elements whose text passes IsCalendarHref are returned, as their raw text.
            var calendarCollection =
                doc.GetElementsByTagName("href").Cast<XmlNode>()
                    .Where(this.IsCalendarHref)
                    .Select(node => node.InnerText)
                    .ToList();

            return calendarCollection;
        }

        private bool IsCalendarHref(XmlNode node)
        {
            string href = node?.InnerText ?? string.Empty;
            var exclusions = new[] { "/" + this.UserEmail + "/" }.Concat(this._configuration.OracleCommunicationsCalendarExclusions);

            // Entries without a trailing slash, such as single files, are rejected; exclusion
            // suffixes are compared ignoring case.
            return href.EndsWith("/") && exclusions.All(suffix => !href.EndsWith(suffix, StringComparison.OrdinalIgnoreCase));
        }

        private void ProcessCalendar(string url)
        {
            try
            {
                string calendarId;
                var appList = this.GetAppointments(url, out calendarId);

                // A URL ending in /calendar/ is taken as the user's main calendar, with an Id
                // built from the user name and import domain and the MAIN_CALENDAR name; any other
                // calendar uses the id from GetAppointments for both.
                bool isMainCalendar = url.EndsWith("/calendar/");

                var calendarItem = new InternalCalendar(this._configuration, this.UserId)
                                       {
                                           Id = isMainCalendar ? AsUserEmailHelper.ImportExportAsEmailAddress(this.UserId, this._configuration.ImportDomain, false) : calendarId,
                                           Name = isMainCalendar ? InternalCalendar.MAIN_CALENDAR : calendarId
                                       };

                if (appList != null)
                {
                    appList.ForEach(appUrl => this.ProcessAppointment(appUrl, calendarItem));
                }

                // false keeps the calendar from counting as an appointment success, since each
                // appointment records its own result.
                this._appointmentProcessor.SaveCalendarResult(calendarItem, false);
            }
            catch (Exception ex)
            {
                // Errors here are recorded with a null calendar, because the calendar object does
                // not exist yet when fetching the listing fails.
                this._appointmentProcessor.SaveCalendarError(null, ex);
                _logger.Error(ex, "Failed to export calendar for user {0}.", this.UserId);
            }
        }

        private List<string> GetAppointments(string url, out string calendarId)
        {
            string payLoad = StringResources.GetText(1213402986);
            string contentType = "application/xml";
            string method = "GET";
            var response = this.Execute("get appointments collection", this.GetAppUrl(url), method, contentType, payLoad);

            var doc = new XmlDocument();
            doc.LoadXml(response);

            calendarId = doc.GetElementsByTagName("displayname").Cast<XmlNode>().FirstOrDefault()?.InnerText ?? url.Split("/", StringSplitOptions.RemoveEmptyEntries).Last();

            // Only href entries ending in .ics are kept as appointment URLs.
            var appList =
                doc.GetElementsByTagName("href")
                    .Cast<XmlNode>()
                    .Where(node => node.InnerText?.EndsWith(".ics") ?? false)
                    .Select(node => node.InnerText)
                    .ToList();

            return appList;
        }

        private void ProcessAppointment(string url, InternalCalendar calendar)
        {
            try
            {
                string method = "GET";
                var response = this.Execute("get appointment", this.GetAppUrl(url), method);

                // Parse and save failures are recorded inside the processor; this catch records
                // fetch failures and anything else that escapes, against the calendar.
                this._appointmentProcessor.ProcessAppointment(url, calendar.Name, response);
            }
            catch (Exception ex)
            {
                this._appointmentProcessor.SaveCalendarError(calendar, ex);
                _logger.Error(ex, "Failed to export appointment.");
            }
        }

        private string GetAppUrl(string url)
        {
            const string UriSeparator = "calendars/all/";
            int index = url.IndexOf(UriSeparator);

            return this.GetCalendarCollectionUrl() + url.Substring(index + UriSeparator.Length);
        }
    }
}
