/*
 * Reports a connection test's state as a HAL resource: whether it completed, its step results, and
 * a self link built from TestId.
 */
using System.Collections.Generic;

namespace PoweredBy.Web.Models.ZenroVoApi.TestConnection
{
    public class TestConnectionStateModel : WebApi.Hal.Representation
    {
        public TestConnectionStateModel()
        {
            this.Rel = LinkTemplates.TestConnection.State.Rel;
        }

        public string TestId { get; set; }

        public bool IsCompleted { get; set; }

        public IList<TestResult> Results { get; set; }

        protected override void CreateHypermedia()
        {
            // Without a TestId the link has no test key to point at.
            this.Href = LinkTemplates.TestConnection.State.CreateLink(new{ testId = this.TestId }).Href;
        }
    }
}
