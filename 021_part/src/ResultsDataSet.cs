using System;
using System.Data;

/// <summary>
/// The item results that MigrationResultsForm shows for one user: an export table and an import
/// table, each with one row per item result (type, result code, item id, reason, user id and
/// details). AddExportResultsRow and AddImportResultsRow add a row to the export and the import
/// table.
/// </summary>
[Serializable]
internal sealed class ResultsDataSet : DataSet
{
    public ResultsDataSet()
    {
        Tables.Add(new ExportResultsTable());
        Tables.Add(new ImportResultsTable());
    }

    /// <summary>Columns shared by both tables, named as the ItemResult members they hold.</summary>
    internal abstract class ResultsTable : DataTable
    {
        protected ResultsTable(string tableName) : base(tableName)
        {
            Columns.Add("DetailedType", typeof(string));
            Columns.Add("Code", typeof(int));
            Columns.Add("Id", typeof(string));
            Columns.Add("Reason", typeof(string));
            Columns.Add("UserId", typeof(string));
            Columns.Add("Details", typeof(string));
        }

        protected DataRow AddResultRow(string detailedType, int code, string id, string reason, string userId, string details)
        {
            return Rows.Add(detailedType, code, id, reason, userId, details);
        }
    }

    internal sealed class ExportResultsTable : ResultsTable
    {
        public ExportResultsTable() : base("ExportResults")
        {
        }

        public DataRow AddExportResultsRow(string detailedType, int code, string id, string reason, string userId, string details)
        {
            return AddResultRow(detailedType, code, id, reason, userId, details);
        }
    }

    internal sealed class ImportResultsTable : ResultsTable
    {
        public ImportResultsTable() : base("ImportResults")
        {
        }

        public DataRow AddImportResultsRow(string detailedType, int code, string id, string reason, string userId, string details)
        {
            return AddResultRow(detailedType, code, id, reason, userId, details);
        }
    }
}

/// <summary>Binds a filled export results table on the UI thread.</summary>
internal delegate void RecordHandler(ResultsDataSet.ExportResultsTable table);

/// <summary>Binds a filled import results table on the UI thread.</summary>
internal delegate void ItemHandler(ResultsDataSet.ImportResultsTable table);
