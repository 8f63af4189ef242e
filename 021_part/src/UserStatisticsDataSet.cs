using System;
using System.Data;

/// <summary>
/// The status grid's data: one UserStatistics row per migrated user (counts of exported and
/// imported items, status text, migration state, object type, secondary id and imported size).
/// MigrationStatusView adds a row when a user first reports and updates its fields afterwards.
/// </summary>
[Serializable]
internal sealed class UserStatisticsDataSet : DataSet
{
    private readonly UserStatisticsDataTable userStatisticsTable;

    public UserStatisticsDataSet()
    {
        DataSetName = "UserStatisticsDS";
        userStatisticsTable = new UserStatisticsDataTable();
        Tables.Add(userStatisticsTable);
    }

    public UserStatisticsDataTable GetUserStatisticsTable()
    {
        return userStatisticsTable;
    }

    internal sealed class UserStatisticsDataTable : DataTable
    {
        public UserStatisticsDataTable() : base("UserStatistics")
        {
            Columns.Add("TotalImportSuccess", typeof(int));
            Columns.Add("TotalImportFailure", typeof(int));
            Columns.Add("TotalExportSuccess", typeof(int));
            Columns.Add("UserExportName", typeof(string));
            Columns.Add("UserId", typeof(string));
            StatusColumn = Columns.Add("Status", typeof(string));
            StatusColumn.MaxLength = 255;
            Columns.Add("TotalExportFailure", typeof(int));
            Columns.Add("TotalExportWarnings", typeof(int));
            Columns.Add("TotalImportWarnings", typeof(int));
            Columns.Add("State", typeof(int));
            Columns.Add("ObjectType", typeof(string));
            Columns.Add("SlaveId", typeof(string));
            Columns.Add("SizeImported", typeof(string));
        }

        public DataColumn StatusColumn { get; private set; }

        public UserStatisticsRow AddUserStatisticsRow(int totalImportSuccess, int totalImportFailure, int totalExportSuccess,
            string userExportName, string userId, string status, int totalExportFailure, int totalExportWarnings,
            int totalImportWarnings, int state, string objectType, string slaveId, string sizeImported)
        {
            var row = (UserStatisticsRow)NewRow();
            row.ItemArray = new object[]
            {
                totalImportSuccess, totalImportFailure, totalExportSuccess, userExportName, userId, status,
                totalExportFailure, totalExportWarnings, totalImportWarnings, state, objectType, slaveId, sizeImported
            };
            Rows.Add(row);
            return row;
        }

        protected override Type GetRowType()
        {
            return typeof(UserStatisticsRow);
        }

        protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
        {
            return new UserStatisticsRow(builder);
        }
    }

    internal sealed class UserStatisticsRow : DataRow
    {
        internal UserStatisticsRow(DataRowBuilder builder) : base(builder)
        {
        }

        public int TotalImportSuccess { get { return GetInt("TotalImportSuccess"); } set { this["TotalImportSuccess"] = value; } }
        public int TotalImportFailure { get { return GetInt("TotalImportFailure"); } set { this["TotalImportFailure"] = value; } }
        public int TotalExportSuccess { get { return GetInt("TotalExportSuccess"); } set { this["TotalExportSuccess"] = value; } }
        public int TotalExportFailure { get { return GetInt("TotalExportFailure"); } set { this["TotalExportFailure"] = value; } }
        public int TotalExportWarnings { get { return GetInt("TotalExportWarnings"); } set { this["TotalExportWarnings"] = value; } }
        public int TotalImportWarnings { get { return GetInt("TotalImportWarnings"); } set { this["TotalImportWarnings"] = value; } }
        public int State { get { return GetInt("State"); } set { this["State"] = value; } }
        public string UserExportName { get { return GetString("UserExportName"); } set { this["UserExportName"] = value; } }
        public string UserId { get { return GetString("UserId"); } set { this["UserId"] = value; } }
        public string Status { get { return GetString("Status"); } set { this["Status"] = value; } }
        public string ObjectType { get { return GetString("ObjectType"); } set { this["ObjectType"] = value; } }
        public string SlaveId { get { return GetString("SlaveId"); } set { this["SlaveId"] = value; } }
        public string SizeImported { get { return GetString("SizeImported"); } set { this["SizeImported"] = value; } }

        private int GetInt(string column)
        {
            return IsNull(column) ? 0 : (int)this[column];
        }

        private string GetString(string column)
        {
            return IsNull(column) ? null : (string)this[column];
        }
    }
}
