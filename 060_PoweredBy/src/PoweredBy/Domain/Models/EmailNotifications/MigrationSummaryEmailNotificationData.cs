/*
 * Summary notification settings; Stages is stored under the JSON name percent_completed as
 * percentages, each with an enable flag.
 */
using System.Text.Json.Serialization;

namespace PoweredBy.Domain.Models.EmailNotifications;

public class MigrationSummaryEmailNotificationData
{
    [JsonPropertyName("percent_completed")] public List<PercentCompleted> Stages { get; set; } = new();

    public bool GenerateMigrationReport { get; set; } = false;

    public class PercentCompleted
    {
        public int Percent { get; set; }
        public bool Enable { get; set; }
    }
}
