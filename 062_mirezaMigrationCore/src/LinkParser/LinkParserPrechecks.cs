using mireza.Common;
using mireza.Common.Database;

namespace mireza.Migration.Core.LinkParser
{
    /// <summary>
    /// Checks, before a user's migration starts, that the link parser (which rewrites links to
    /// migrated documents) can run for that user. A failed check sets user.PreMigrationStepFail.
    /// </summary>
    public interface ILinkParserMappingPrecheck
    {
        bool IsApplicable(Configuration configuration, UserConfiguration user, bool checkUsersOnly);

        void Check(Configuration configuration, UserConfiguration user);
    }

    /// <summary>Removes the failed items kept for a user (before the user is migrated again).</summary>
    public interface IFailedItemSynchronizer
    {
        void ClearForUser(Configuration configuration, string userId);
    }

    public class LinkParserMappingPrecheck : ILinkParserMappingPrecheck
    {
        /// <summary>
        /// The check applies to real runs (not user checks) of users whose documents are
        /// migrated, since only their documents' links are mapped.
        /// </summary>
        public bool IsApplicable(Configuration configuration, UserConfiguration user, bool checkUsersOnly)
        {
            return !checkUsersOnly && configuration != null && user != null && user.ProcessDocuments;
        }

        /// <summary>
        /// The links of a user's documents are mapped by the user's source and target names; a
        /// user without either cannot be mapped.
        /// </summary>
        public void Check(Configuration configuration, UserConfiguration user)
        {
            if (user == null) throw new ArgumentNullException(nameof(user));
            if (string.IsNullOrWhiteSpace(user.ExportName) || string.IsNullOrWhiteSpace(user.ImportName))
            {
                user.PreMigrationStepFail = true;
            }
        }
    }

    public class FailedItemSynchronizer : IFailedItemSynchronizer
    {
        public void ClearForUser(Configuration configuration, string userId)
        {
            if (configuration == null) throw new ArgumentNullException(nameof(configuration));
            if (string.IsNullOrEmpty(userId)) return;

            IDbAccess db = DbAccessFactory.Create(configuration, typeof(FailedItemRetry), userId, true);
            var ids = new HashSet<string>(db.GetObjects<FailedItemRetry>(new Dictionary<string, object> { { nameof(FailedItemRetry.UserId), userId } })
                .Select(o => o.Id)
                .Where(id => !string.IsNullOrEmpty(id)));
            if (ids.Count == 0) return;

            db.BulkDelete(new List<DbConstraint> { new DbConstraint { Name = nameof(FailedItemRetry.UserId), Value = userId } }, ids, FailedItemHelper.CHUNK_SIZE);
        }
    }
}
