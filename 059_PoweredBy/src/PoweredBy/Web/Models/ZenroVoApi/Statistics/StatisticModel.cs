/*
 * Presents a migration's summary statistics as a HAL resource: its state, start and end times,
 * source, destination and totals. The constructor sets the relation. CreateHypermedia builds the
 * self link and a migration link from Id, and it adds an item-statistics link only once the
 * migration has started.
 */
using System;
using PoweredBy.Domain.Models.Statistics;
using MelveVia.Grpc.Common.Models.Enums;

namespace PoweredBy.Web.Models.ZenroVoApi.Statistics
{
    public class StatisticModel : WebApi.Hal.Representation
    {
        public StatisticModel()
        {
            this.Rel = LinkTemplates.Statistics.Statistic.Rel;
        }

        public Guid Id { get; set; }

        public MigrationProcessState MigrationProcessState { get; set; }

        public DateTime? StartedOn { get; set; }

        public DateTime? EndOn { get; set; }

        public string Source { get; set; }

        public string Destination { get; set; }

        public TotalStatisticsModel Statistics { get; set; }

        protected override void CreateHypermedia()
        {
            this.Href = LinkTemplates.Statistics.Statistic.CreateLink(new { id = Id }).Href;
            // The statistic and the migration links are both built from the same Id.
            this.Links.Add(LinkTemplates.Migrations.Migration.CreateLink(new { id = Id }));
            if (MigrationProcessState != MigrationProcessState.NotStarted) 
            {
                // Requests the first page, number 0, of 20 items.
                this.Links.Add(LinkTemplates.Statistics.MigrationItemsStatistics.CreateLink(new { id = Id, pageNumber = 0, pageSize = 20 }));
            }
        }
    }
}
