/*
 * Model for notifications of the MigrationItemFailed type. Converting from an entry parses its
 * JSON Data into MigrationItemFailedNotificationData and replaces it with defaults when the delay
 * is missing or has zero minutes. SerializeData writes Data back as camel-case JSON, using a fresh
 * object when Data is null.
 */
using System.Text.Json;
using PoweredBy.Common.Models;
using PoweredBy.Common.Utils;
using PoweredBy.DataAccess.Models;

namespace PoweredBy.Domain.Models.EmailNotifications;

public class MigrationItemFailedNotificationModel : EmailNotificationModel
{
    public MigrationItemFailedNotificationModel()
    {
    }

    public MigrationItemFailedNotificationModel(EmailNotificationEntry entry) : base(entry)
    {
    }

    public static implicit operator MigrationItemFailedNotificationModel(EmailNotificationEntry entry)
    {
        var data = DeserializeData<MigrationItemFailedNotificationData>(entry.Data);

        // The replacement is a whole new data object, so a stored GenerateMigrationReport of true
        // is reset to false whenever TimeMin is 0.
        if (data?.Delay == null || data.Delay.TimeMin == 0)
        {
            data = new MigrationItemFailedNotificationData
            {
                Delay = new Delay
                {
                    Hour = JobExecutionTime.DefaultStart,
                    TimeMin = 15
                }
            };
        }

        return new MigrationItemFailedNotificationModel(entry) { Data = data };
    }

    protected override string SerializeData()
    {
        return JsonSerializer.Serialize(Data ?? new MigrationItemFailedNotificationData(), SystemTextJsonOptions.CamelCase);
    }

    public MigrationItemFailedNotificationData Data { get; set; }
}
