/*
 * Turns a stored email notification entry into a typed model whose Data lists completion-percent
 * stages, and writes that Data back as camel-case JSON. The implicit conversion deserializes
 * entry.Data, swaps a null result for a new data object, fills in default stages when the list is
 * null or empty, and then sorts the stages by Percent. SerializeData is the reverse path and never
 * serializes null Data.
 */
using PoweredBy.Common.Utils;
using PoweredBy.DataAccess.Models;
using System.Text.Json;

namespace PoweredBy.Domain.Models.EmailNotifications
{
    public class MigrationSummaryEmailNotificationModel : EmailNotificationModel
    {
        public MigrationSummaryEmailNotificationModel() { }

        public MigrationSummaryEmailNotificationModel(EmailNotificationEntry entry)
            : base(entry) { }

        public static implicit operator MigrationSummaryEmailNotificationModel(EmailNotificationEntry entry)
        {
            var data = DeserializeData<MigrationSummaryEmailNotificationData>(entry.Data);

            if (data == null)
            {
                data = new MigrationSummaryEmailNotificationData();
            }

            // The defaults are 25, 50 and 75 disabled plus 100 enabled, so a new entry sends only
            // at completion. A stored list is kept as is and only reordered, e.g. 100, 25 becomes
            // 25, 100.
            if (data.Stages == null || data.Stages.Count == 0)
            {
                data.Stages = new List<MigrationSummaryEmailNotificationData.PercentCompleted>
                {
                    new MigrationSummaryEmailNotificationData.PercentCompleted(){ Enable = false, Percent = 25 },
                    new MigrationSummaryEmailNotificationData.PercentCompleted(){ Enable = false, Percent = 50 },
                    new MigrationSummaryEmailNotificationData.PercentCompleted(){ Enable = false, Percent = 75 },
                    new MigrationSummaryEmailNotificationData.PercentCompleted(){ Enable = true,  Percent = 100},
                };
            }

            // Sort By Percent
            data.Stages = data.Stages.OrderBy(x => x.Percent).ToList();

            return new MigrationSummaryEmailNotificationModel(entry)
            {
                Data = data,
            };
        }

        protected override string SerializeData()
        {
            return JsonSerializer.Serialize(Data ?? new MigrationSummaryEmailNotificationData(), SystemTextJsonOptions.CamelCase);
        }

        public MigrationSummaryEmailNotificationData Data { get; set; }
    }
}
