using Dapper;
using mireza.Common;
using PoweredBy.DataAccess.Models.DomainStatistics;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace PoweredBy.DataAccess.Repositories.DomainStatistics
{
    public partial class DomainStatisticsRepository
    {
        private const string GET_LINK_PARSER_STATISTICS_SP = "GetLinkParserStatisticsForPortal";

        /// <summary>
        /// The link parser totals of the domain's statistics database. All five mime-type keys
        /// are present (zero when nothing is stored), and a domain without a database or row gives
        /// all zeros.
        /// </summary>
        public LinkParserDomainStatistics GetLinkParserStatistics(string domain)
        {
            ThrowIf.Argument.IsEmpty(domain, nameof(domain));

            LinkParserStatisticsRow row = _retryExecuter.Execute(() =>
            {
                using (var connection = _connectionFactory.CreateConnection())
                {
                    OpenConnection(connection, GET_LINK_PARSER_STATISTICS_SP);
                    if (!ChangeDataBase(connection, domain))
                    {
                        return null;
                    }

                    return connection.Query<LinkParserStatisticsRow>(GET_LINK_PARSER_STATISTICS_SP, commandType: CommandType.StoredProcedure).SingleOrDefault();
                }
            }, GET_LINK_PARSER_STATISTICS_SP);

            var statistics = new LinkParserDomainStatistics
            {
                ReplacedByMimeType = new Dictionary<string, long>
                {
                    ["Docs"] = 0L,
                    ["Sheets"] = 0L,
                    ["Slides"] = 0L,
                    ["Folders"] = 0L,
                    ["Other"] = 0L
                }
            };

            if (row == null)
            {
                return statistics;
            }

            statistics.Scanned = row.Scanned;
            statistics.Mapped = row.Mapped;
            statistics.Replaced = row.Replaced;
            statistics.AlreadyReplaced = row.AlreadyReplaced;
            statistics.NoLinksUsers = row.NoLinksUsers;
            statistics.ReplacedByMimeType["Docs"] = row.ReplacedDocs;
            statistics.ReplacedByMimeType["Sheets"] = row.ReplacedSheets;
            statistics.ReplacedByMimeType["Slides"] = row.ReplacedSlides;
            statistics.ReplacedByMimeType["Folders"] = row.ReplacedFolders;
            statistics.ReplacedByMimeType["Other"] = row.ReplacedOther;
            return statistics;
        }
    }
}
