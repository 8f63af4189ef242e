using PoweredBy.Domain.MigrationReadiness;
using mireza.Common;

namespace PoweredBy.Web.Models.MigrationReadiness
{
    /// <summary>
    /// One row in the readiness result list; it is either a real test or a heading that groups the
    /// tests below it.
    /// </summary>
    public class DetailTestModel
    {
        /// <summary>
        /// Test Id
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Test Description
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Test Message
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Results of the test
        /// </summary>
        public TestStatus Status { get; set; }

        /// <summary>
        /// Indicates if the Test is a Group Section or a real Test
        /// </summary>
        public bool IsGroupSection { get; set; }
    }
}
