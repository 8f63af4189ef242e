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
    }
}
