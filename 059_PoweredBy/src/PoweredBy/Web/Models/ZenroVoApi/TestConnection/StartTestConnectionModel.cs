/*
 * Answers the start of a connection test as a HAL resource whose self link comes from MigrationId
 * and which links to the test-state resource through TestId.
 */
using System;

namespace PoweredBy.Web.Models.ZenroVoApi.TestConnection
{
    public class StartTestConnectionModel : WebApi.Hal.Representation
    {
        public StartTestConnectionModel()
        {
            this.Rel = LinkTemplates.TestConnection.Start.Rel;
        }

        public Guid MigrationId { get; set; }

        public string TestId { get; set; }

        protected override void CreateHypermedia()
        {
            this.Href = LinkTemplates.TestConnection.Start.CreateLink(new { id = this.MigrationId }).Href;
            // Uses the same template and key as TestConnectionStateModel's self link, so both lead
            // to the same state URL.
            this.Links.Add(LinkTemplates.TestConnection.State.CreateLink(new { testId = this.TestId }));
        }
    }
}
