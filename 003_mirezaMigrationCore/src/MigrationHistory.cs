using StackExchange.Redis;
using System.Data.SQLite;
using System.Diagnostics.CodeAnalysis;
using mireza.Common;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Migration history record
    /// </summary>
    public class MigrationHistory : InternalBase,IMigrationHistory
    {
        private string hash;

        /// <summary>
        /// Default base constructor
        /// </summary>
        public MigrationHistory()
        {

        }

        /// <summary>
        /// Constructor with base path
        /// </summary>
        /// <param name="configuration">Base configuration context</param>
        /// <param name="userId">User ID</param>
        /// <param name="id">History ID.</param>
        public MigrationHistory(Configuration configuration, string userId, string id) : base(configuration, userId)
        {
            // The user ID goes to the base class as its second argument, and the history ID
            // becomes the record's own Id.
            this.Id = id;
        }


        /// <summary>
        /// Returns the string of key identifier for
        /// this history record.
        /// </summary>
        public string Hash
        {
            // Hash may be left null. MigrationHistoryCache.GetBytes reads Hash.Length without
            // checking for null.
            get { return hash; }
            set { hash = value; }
        }


    }
}
