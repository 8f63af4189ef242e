namespace mireza.Migration.Core
{
    /// <summary>
    /// Base of a set of readiness checks run before a migration: each check reads the migration's
    /// configuration and writes what it finds below the scan's results folder.
    /// </summary>
    public abstract class BaseReadinessRules
    {
        protected readonly Configuration _configuration;
        protected readonly string _resultsPath;

        protected BaseReadinessRules(Configuration configuration, string resultsPath)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _resultsPath = resultsPath;
        }

        /// <summary>
        /// Writes the entries a check found as "&lt;category&gt;.csv" (one row per entry, a header of
        /// the entry's properties) in the results folder; with no results folder nothing is written.
        /// </summary>
        protected void WriteResultsFile<T>(object category, IEnumerable<T> entries)
        {
            if (string.IsNullOrEmpty(_resultsPath) || entries == null)
            {
                return;
            }

            Directory.CreateDirectory(_resultsPath);
            var path = Path.Combine(_resultsPath, category + ".csv");
            using (var writer = new StreamWriter(path, false))
            using (var csv = new CsvHelper.CsvWriter(writer, System.Globalization.CultureInfo.InvariantCulture))
            {
                csv.WriteRecords(entries);
            }
        }
    }
}
