using mireza.Common;
using mireza.Common.MigrationReadiness;
using mireza.Migration.Core.DomainItems;
using System;
using System.Threading;

namespace mireza.Migration.Core.DomainItems
{
    /// <summary>
    /// Base class for domain items collectors providing common functionality.
    /// </summary>
    public abstract class BaseDomainItemsCollector : IDomainItemsCollector
    {
        protected readonly Configuration _configuration;
        protected readonly CancellationToken _token;

        /// <summary>
        /// Common system identifier used across implementations.
        /// </summary>
        protected const string SYSTEM = "SYSTEM";

        /// <summary>
        /// Event fired when items (users, groups, group members) are obtained.
        /// </summary>
        public event EventHandler<ItemsObtainedEventArgs> ItemsObtained;
        /// <summary>
        /// Template method - handles common flow for obtaining domain items.
        /// </summary>
        public DomainItemsResult GetDomainItems()
        {
            // Failures are logged through the subclass logger and then rethrown with the original
            // stack trace.
            try
            {
                return ObtainDomainItems();
            }
            catch (Exception ex)
            {
                LogError(ex, StringDecoder.alt(-1720732574));
                throw;
            }
        }
        /// <summary>
        /// Abstract method - implement to perform the actual work.
        /// </summary>
        protected abstract DomainItemsResult ObtainDomainItems();
        /// <summary>
        /// Abstract method - logging implementation.
        /// </summary>
        protected abstract void LogError(Exception ex, string message);
        /// <summary>
        /// Abstract method - format panel fill string.
        /// </summary>
        protected abstract string FormatResultMessage(DomainItemsResult domainItems);
        /// <summary>
        /// Provides a function to format the result message for UI panels.
        /// </summary>
        public Func<DomainItemsResult, string> FormatResultMessageFunc => FormatResultMessage;
        /// <summary>
        /// Initializes a new instance of the BaseDomainItemsCollector class.
        /// </summary>
        /// <param name="configuration">The configuration object.</param>
        /// <param name="token">The cancellation token.</param>
        protected BaseDomainItemsCollector(Configuration configuration, CancellationToken token)
        {
            // A null configuration is rejected when the collector is constructed, not later when
            // it is used.
            _configuration = configuration ?? throw new ArgumentNullException(StringDecoder.alt(-1720732545));
            _token = token;
        }
        /// <summary>
        /// Helper method to fire the items obtained event.
        /// </summary>
        /// <param name="usersCount">Number of users obtained.</param>
        protected void FireItemsObtainedEvent(long usersCount)
        {
            // The group and group-member counts are reported as zero.
            FireItemsObtainedEvent(usersCount, 0, 0);
        }
        /// <summary>
        /// Helper method to fire the items obtained event.
        /// </summary>
        /// <param name="usersCount">Number of users obtained.</param>
        /// <param name="groupsCount">Number of groups obtained.</param>
        protected void FireItemsObtainedEvent(long usersCount, long groupsCount)
        {
            FireItemsObtainedEvent(usersCount, groupsCount, 0);
        }
        /// <summary>
        /// Helper method to fire the items obtained event.
        /// </summary>
        /// <param name="usersCount">Number of users obtained.</param>
        /// <param name="groupsCount">Number of groups obtained.</param>
        /// <param name="groupMembersCount">Number of group members obtained.</param>
        protected void FireItemsObtainedEvent(long usersCount, long groupsCount, long groupMembersCount)
        {
            var eventArgs = new ItemsObtainedEventArgs
            {
                UsersObtained = usersCount,
                GroupsObtained = groupsCount,
                GroupMembersObtained = groupMembersCount
            };
            RaiseEvent(eventArgs, this, ref ItemsObtained);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private void RaiseEvent<TEventArgs>(TEventArgs e, object sender, ref EventHandler<TEventArgs> eh)
        {
            // The handler is read once into a local, so an unsubscribe between the null check and
            // the call cannot cause a null reference.
            var handler = System.Threading.Volatile.Read(ref eh);
            if (handler != null)
            {
                // Handlers run on the caller's thread, and an exception from a handler propagates
                // to the collector.
                handler(sender, e);
            }
        }
    }
    /// <summary>
    /// Carries counts only. Counts that were not reported are zero.
    /// </summary>
    public class ItemsObtainedEventArgs
    {
        private long usersObtained;
        private long groupsObtained;
        private long groupMembersObtained;
        /// <summary>
        /// Gets or sets the number of users obtained.
        /// </summary>
        public long UsersObtained { get => usersObtained; set => usersObtained = value; }
        /// <summary>
        /// Gets or sets the number of groups obtained.
        /// </summary>
        public long GroupsObtained { get => groupsObtained; set => groupsObtained = value; }
        /// <summary>
        /// Gets or sets the number of group members obtained.
        /// </summary>
        public long GroupMembersObtained { get => groupMembersObtained; set => groupMembersObtained = value; }
    }
}
