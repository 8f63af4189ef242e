/*
 * Reads and updates email notification settings through two stored procedures and the base
 * repository helpers. Reads return either a list for a project or a single entry by id.
 */
using mireza.Common;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PoweredBy.DataAccess.Repositories
{
    public class EmailNotificationsRepository
        : BaseRepository<EmailNotificationEntry>, IEmailNotificationsRepository
    {
        private const string GET_SP = "GetEmailNotifications";
        private const string UPDATE_SP = "UpdateEmailNotification";

        public EmailNotificationsRepository
            (IConnectionFactory connectionFactory, IRetryExecuter retryExecuter)
            : base(connectionFactory, retryExecuter)
        {
        }

        public List<EmailNotificationEntry> Get(Guid? projectId)
        {
            // A null projectId is sent as a null parameter; which rows that returns is up to the
            // procedure.
            return this.GetList<EmailNotificationEntry>(GET_SP, new { ProjectId = projectId }).ToList();
        }

        public EmailNotificationEntry Get(int id)
        {
            // Uses the same procedure filtered by id; FirstOrDefault returns null when nothing
            // matches and ignores extra rows.
            return this.GetList<EmailNotificationEntry>(GET_SP, new { id }).FirstOrDefault();
        }

        public void Update(
            int id, bool enable, string subject = null, string address = null, string body = null,
            string data = null, int? localTimeZone = null)
        {
            // Optional values left out are sent as null, so the procedure receives all seven
            // parameters on every call; how it treats those nulls decides whether stored values
            // are cleared or kept.
            this.Execute(UPDATE_SP,
                new { id, enable, subject, address, body, data, localTimeZone });
        }
    }
}
