/*
 * Reads email notification settings, either for a project (nullable id) or by int id, and updates
 * one of them.
 */
using PoweredBy.DataAccess.Models;

namespace PoweredBy.DataAccess.Repositories.Interfaces;

public interface IEmailNotificationsRepository
{
    List<EmailNotificationEntry> Get(Guid? projectId);
    EmailNotificationEntry Get(int id);
    /// <summary>
    /// Only enable is required; every other value is optional and null by default.
    /// </summary>
    void Update(int id, bool enable, string subject = null, string address = null, string body = null, string data = null, int? localTimeZone = null);
}
