/*
 * Stores scan units of type T in a database and writes them back out as CSV reports. Save stamps
 * each unit with a fresh id before storing it. GenerateReport reads the stored units back, user by
 * user, into one file. CleanUp clears the SQLite connection pools. Save and CleanUp log and
 * rethrow failures, while GenerateReport logs them and returns false.
 */
using MelveVia.Grpc.Common.Models;
using mireza.Common;
using mireza.Migration.Core.Interfaces;
using CsvHelper;
using CsvHelper.Configuration;
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace mireza.Migration.Core.EnvironmentScan
{
    public class ScanReportUnitsManager<T> : IScanReportUnitsManager
        where T : BaseEnvironmentScanUnit, new()
    {
        private readonly Logger _logger = LogManager.GetLogger(nameof(ScanReportUnitsManager<T>));
        private readonly IDbAccess _dbAccess;

        public ScanReportUnitsManager(
            Configuration configuration,
            IDbAccessCreator dbAccessCreator
            )
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            if (dbAccessCreator == null)
            {
                throw new ArgumentNullException(nameof(dbAccessCreator));
            }

            // The accessor is created once per manager and bound to type T, the same type that
            // GenerateReport later queries.
            _dbAccess = dbAccessCreator.Create(configuration, typeof(T), configuration.ApplicationName, true);
        }

        public void Save(BaseEnvironmentScanUnit unit)
        {
            try
            {
                // The id is the SHA-1 of a new GUID string, so each call gives the unit a new id,
                // even if it was saved before.
                unit.InternalId = StringUtil.SHA1(Guid.NewGuid().ToString());
                _dbAccess.Save(unit);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Saving BaseEnvironmentScanUnit");
                throw;
            }
        }

        public void CleanUp()
        {
            try
            {
                DatabaseCreator.SQLiteClearAllPools();                                
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to clean up the Scan reports database. There may be unhandled issues with the clean up.");
                throw;
            }
        }

        public bool GenerateReport(string fileName, ClassMap mapping, IEnumerable<string> userIds)
        {
            var status = false;
            try
            {
                _logger.Debug("Generating report: {0}", fileName);

                // FileMode.Create overwrites an existing report. An empty userIds leaves an empty
                // file and still returns true.
                using (var fs = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite))
                using (var csv = new CsvWriter(new StreamWriter(fs, Encoding.UTF8), CultureInfo.InvariantCulture, false))
                {
                    csv.Configuration.RegisterClassMap(mapping);

                    foreach (var userId in userIds)
                    {
                        var dbParameters = new Dictionary<string, object>()
                        {
                            { nameof(BaseEnvironmentScanUnit.UserId), userId }
                        };

                        // Records are matched on UserId and fetched as a deferred sequence that
                        // the writer consumes, one user at a time.
                        var userRecords = _dbAccess.GetObjectsDeferred<T>(dbParameters);
                        csv.WriteRecords(userRecords);
                    }
                }
                status = true;

                _logger.Debug("Generated report: {0}", fileName);
            }
            catch (Exception ex)
            {
                // The exception is not rethrown, so callers learn of a failure only through the
                // false return.
                _logger.Error(ex, "Failed to create report: {0}", fileName);
            }

            return status;
        }
    }
}
