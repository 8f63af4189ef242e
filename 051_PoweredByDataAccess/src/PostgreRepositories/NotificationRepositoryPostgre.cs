/*
 * Stores per-user notifications and runs the queries over them through PostgreSQL functions. Most
 * methods pass an anonymous parameter object to the inherited helpers. The three calls that send
 * lists (the meta-type filter, the ids to mark as viewed, and the meta types to delete) work
 * differently. They build arrays of ArrayPostgre or ArrayLongPostgre items, take a connection from
 * the NpgsqlDataSourceCache data source for that element type, and run the query through Dapper
 * inside the retry executer. Enums are sent as short, or as int inside array items.
 */
using PoweredBy.Common.Notification;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Models.Postgre;
using PoweredBy.DataAccess.Repositories.Interfaces;
using Dapper;
using mireza.Common;

namespace PoweredBy.DataAccess.PostgreRepositories;

public class NotificationRepositoryPostgre : BaseRepositoryPostgre<NotificationEntry>, INotificationRepository
{
    #region Const

    private const string GET_NOTIFICATIONS_SP = "GetNotifications";
    private const string INSERT_NOTIFICATION_SP = "InsertNotification";
    private const string DELETE_NOTIFICATION_SP = "DeleteNotification";
    private const string SET_NOTIFICATION_AS_VIEWED_SP = "SetNotificationAsViewed";
    private const string CLEANUP_OUTDATE_NOTIFICATIONS = "CleanupOutDateNotifications";
    private const string INCREMENT_FAILS_NOTIFICATION_SP = "IncrementFailedNotification";
    private const string DECREMENT_FAILS_NOTIFICATION_SP = "DecrementFailedNotification";
    private const string DELETE_NOTIFICATION_BY_PREDICATE_SP = "DeleteNotificationByPredicate";
    private const string GET_NOTIFICATION_MIN_DATE_SP = "GetNotificationMinDate";
    private const string GET_NOTIFICATIONS_TOTAL_COUNT_SP = "GetNotificationsTotalCount";
    /// <summary>
    /// Type names handed to NpgsqlDataSourceCache together with the element type: ARRAY_TYPE pairs
    /// with ArrayPostgre and ARRAY_LONG_TYPE with ArrayLongPostgre.
    /// </summary>
    private const string ARRAY_TYPE = "Array";
    private const string ARRAY_LONG_TYPE = "ArrayLong";

    #endregion

    #region Constructor

    public NotificationRepositoryPostgre(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter) : base(connectionFactory, retryExecuter)
    {
    }

    #endregion

    #region Properties

    public string LongFormatSymbol { get; } = "%s";

    #endregion

    #region Methods

    public IList<NotificationEntry> GetNotifications(NotificationFilter filter)
    {
        // The whole lambda is the unit the retry executer runs, including the data-source lookup
        // and the connection opening, so any repeated run opens a fresh connection. The function
        // name is passed along with it.
        return _retryExecuter.Execute(() =>
        {
            var arrayDataSource = NpgsqlDataSourceCache.GetDataSource<ArrayPostgre>(_connectionFactory.ConnectionString, ARRAY_TYPE);
            // A null MetaTypes becomes an empty array, so the function always gets an array. Two
            // meta types become two ArrayPostgre items, each holding its enum's int value as Id.
            var parameters = new
            {
                MetaTypes = (filter.MetaTypes ?? new MetaType[0]).Select(id => new ArrayPostgre
                {
                    Id = (int)id
                }).ToArray(),
                filter.MinNotificationIdExclusive,
                filter.UserId,
                filter.ProjectId,
                filter.ConfigurationId,
                filter.DateFrom,
                filter.DateTo,
                filter.StartIndex,
                filter.MaxCount
            };

            var query = QueryToExecuteFunctionWithReturnedValue(GET_NOTIFICATIONS_SP, parameters);
            // ToList runs before the using block disposes the connection, so every row is read
            // while it is open.
            using (var connection = arrayDataSource.OpenConnection())
                return connection.Query<NotificationEntry>(query, parameters).ToList();
        }, GET_NOTIFICATIONS_SP, null, false);
    }

    /// <summary>
    /// Returns the row produced by the insert function, mapped back to NotificationEntry.
    /// </summary>
    public NotificationEntry InsertNotification(NotificationEntry entry)
    {
        return ExecuteSingleFunctionInternal<NotificationEntry>(INSERT_NOTIFICATION_SP, new
        {
            entry.CustomerId,
            entry.UserId,
            Level = (short)entry.Level,
            Type = (short)entry.Type,
            entry.Title,
            entry.Message,
            entry.Date,
            entry.ExpirationDate,
            entry.ConfigurationId,
            entry.ProjectId,
            MetaType = (short)entry.MetaType,
            Count = entry.Count,
            entry.Data,
        });
    }

    public void SetNotificationsAsViewed(Guid userId, long notificationId)
    {
        // Wraps the single id in a one-element list so both overloads share the array path.
        SetNotificationsAsViewed(userId, new List<long>() { notificationId });
    }

    public void SetNotificationsAsViewed(Guid userId, List<long> notificationIds)
    {
        _retryExecuter.Execute(() =>
        {
            var arrayDataSource = NpgsqlDataSourceCache.GetDataSource<ArrayLongPostgre>(_connectionFactory.ConnectionString, ARRAY_LONG_TYPE);
            // notificationIds is not null-coalesced, so a null list throws ArgumentNullException
            // from Select before any query runs.
            var parameters = new
            {
                UserId = userId,
                NotificationIds = notificationIds.Select(b => new ArrayLongPostgre()
                {
                    Id = b
                }).ToArray()
            };

            // Uses QueryToExecuteFunction rather than the returned-value form; the affected-row
            // count from Execute is not used by this void method.
            var query = QueryToExecuteFunction(SET_NOTIFICATION_AS_VIEWED_SP, parameters);
            using (var connection = arrayDataSource.OpenConnection())
                return connection.Execute(query, parameters);
        }, SET_NOTIFICATION_AS_VIEWED_SP, null, false);
    }

    public void IncrementUpdateFailNotification(long id, string messageTempate)
    {
        ExecuteFunction(INCREMENT_FAILS_NOTIFICATION_SP, new { Id = id, MessageTempate = messageTempate });
    }

    /// <summary>
    /// Unlike the increment, this returns the function's int scalar. The MessageTempate spelling
    /// must stay, because member names are bound by name.
    /// </summary>
    public int DecrementUpdateFailNotification(long id, string messageTempate)
    {
        return ExecuteScalarFunctionInternal<int>(DECREMENT_FAILS_NOTIFICATION_SP, new { Id = id, MessageTempate = messageTempate });
    }

    public void DeleteNotification(long id)
    {
        ExecuteFunction(DELETE_NOTIFICATION_SP, new { Id = id });
    }

    public void DeleteNotificationsByPredicate(IList<MetaType> metaTypes)
    {
        _retryExecuter.Execute(() =>
        {
            var arrayDataSource = NpgsqlDataSourceCache.GetDataSource<ArrayPostgre>(_connectionFactory.ConnectionString, ARRAY_TYPE);
            // metaTypes must not be null; an empty list sends an empty array.
            var parameters = new
            {
                MetaTypes = (metaTypes).Select(id => new ArrayPostgre
                {
                    Id = (int)id
                }).ToArray()
            };

            // The query is run with Execute, so whatever the function returns is not read here.
            var query = QueryToExecuteFunctionWithReturnedValue(DELETE_NOTIFICATION_BY_PREDICATE_SP, parameters);
            using (var connection = arrayDataSource.OpenConnection())
                return connection.Execute(query, parameters);
        }, DELETE_NOTIFICATION_BY_PREDICATE_SP, null, false);
    }

    public void CleanupOutDateNotifications()
    {
        // No parameters are sent; which notifications are outdated is decided by the database
        // function.
        ExecuteFunction(CLEANUP_OUTDATE_NOTIFICATIONS, null, null);
    }

    public DateTime? GetNotificationMinDate(Guid userId)
    {
        // Nullable, so a null scalar from the function comes back as null.
        return ExecuteScalarFunctionInternal<DateTime?>(GET_NOTIFICATION_MIN_DATE_SP, new { UserId = userId });
    }

    public long GetNotificationsTotalCount(Guid userId)
    {
        return ExecuteScalarFunctionInternal<long>(GET_NOTIFICATIONS_TOTAL_COUNT_SP, new { UserId = userId });
    }

    #endregion
}
