/*
 * Model for notifications of the UserCompleted type. Converting from an entry parses its JSON Data
 * into UserCompletedEmailNotificationData and replaces it with a default delay when the delay is
 * missing or zero. Serializing writes Data back as camel-case JSON, substituting an empty object
 * for null.
 */
using System.Text.Json;
using PoweredBy.Common.Models;
using PoweredBy.Common.Utils;
using PoweredBy.DataAccess.Models;

namespace PoweredBy.Domain.Models.EmailNotifications;

public class MigrationItemCompletedEmailNotificationModel : EmailNotificationModel
{
    public MigrationItemCompletedEmailNotificationModel()
    {
    }

    public MigrationItemCompletedEmailNotificationModel(EmailNotificationEntry entry) : base(entry)
    {
    }

    public static implicit operator MigrationItemCompletedEmailNotificationModel(EmailNotificationEntry entry)
    {
        var data = DeserializeData<UserCompletedEmailNotificationData>(entry.Data);

        // The whole data object is replaced, not just Delay, so any other stored fields are
        // dropped. For example, a stored TimeMin of 0 becomes TimeMin 15 with the default start
        // hour.
        if (data?.Delay == null || data.Delay.TimeMin == 0)
        {
            data = new UserCompletedEmailNotificationData
            {
                Delay = new Delay
                {
                    Hour = JobExecutionTime.DefaultStart,
                    TimeMin = 15
                }
            };
        }

        return new MigrationItemCompletedEmailNotificationModel(entry) { Data = data };
    }

    protected override string SerializeData()
    {
        // A null Data is written as a default object rather than the JSON literal null.
        return JsonSerializer.Serialize(Data ?? new UserCompletedEmailNotificationData(), SystemTextJsonOptions.CamelCase);
    }

    public UserCompletedEmailNotificationData Data { get; set; }
}
