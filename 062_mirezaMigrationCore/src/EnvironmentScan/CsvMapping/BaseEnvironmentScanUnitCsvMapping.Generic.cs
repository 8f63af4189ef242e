/*
 * Defines the column layout shared by every scan-unit CSV file: each base property maps to a
 * header of the same name and to a position taken from a running counter. The counter starts at
 * zero and ends at 13 after this constructor. Subclass constructors run afterwards and append
 * their own columns from there. The order of the Map calls therefore fixes the column order.
 */
using System;
using System.Linq;
using System.Text;
using CsvHelper.Configuration;
using CsvHelper.Configuration;

namespace mireza.Migration.Core.EnvironmentScan.CsvMapping
{
    /// <summary>
    /// Base class for mapping <see cref="BaseEnvironmentScanUnit"/> to CSV records.
    /// Uses a <see cref="ClassMap{T}"/> to define property mappings.
    /// </summary>
    public class BaseEnvironmentScanUnitCsvMapping<T> : ClassMap<T> where T : BaseEnvironmentScanUnit
    {
        private int _columnIndex;

        /// <summary>
        /// Defines the CSV column mappings for base properties of a <see cref="BaseEnvironmentScanUnit"/>.
        /// </summary>
        public BaseEnvironmentScanUnitCsvMapping()
        {

            // Owner takes index 0; each later call reads the counter and then increments it, so
            // DateModified ends at index 12.
            Map(m => m.Owner).Name(nameof(BaseEnvironmentScanUnit.Owner)).Index(ColumnIndex++);
            Map(m => m.Id).Name(nameof(BaseEnvironmentScanUnit.Id)).Index(ColumnIndex++);
            // When a row is read, the IsFolder field is looked up by header name first, and a
            // folder gets Size 0 whatever its Size field holds. For example, IsFolder=true with
            // Size=4096 yields 0, while IsFolder=false with Size=4096 yields 4096.
            Map(m => m.Size).Name(nameof(BaseEnvironmentScanUnit.Size)).Index(ColumnIndex++).ConvertUsing(row => row.GetField<bool>(nameof(BaseEnvironmentScanUnit.IsFolder)) ? 0L : row.GetField<long>(nameof(BaseEnvironmentScanUnit.Size)));
            Map(m => m.IsFolder).Name(nameof(BaseEnvironmentScanUnit.IsFolder)).Index(ColumnIndex++);
            Map(m => m.MimeType).Name(nameof(BaseEnvironmentScanUnit.MimeType)).Index(ColumnIndex++);
            Map(m => m.SharedExternally).Name(nameof(BaseEnvironmentScanUnit.SharedExternally)).Index(ColumnIndex++);

            Map(m => m.Path).Name(nameof(BaseEnvironmentScanUnit.Path)).Index(ColumnIndex++);
            Map(m => m.PathDepth).Name(nameof(BaseEnvironmentScanUnit.PathDepth)).Index(ColumnIndex++);
            Map(m => m.ParentId).Name(nameof(BaseEnvironmentScanUnit.ParentId)).Index(ColumnIndex++);

            Map(m => m.Limitations).Name(nameof(BaseEnvironmentScanUnit.Limitations)).Index(ColumnIndex++);
            Map(m => m.LimitationsReason).Name(nameof(BaseEnvironmentScanUnit.LimitationsReason)).Index(ColumnIndex++);

            Map(m => m.DateCreated).Name(nameof(BaseEnvironmentScanUnit.DateCreated)).Index(ColumnIndex++);
            Map(m => m.DateModified).Name(nameof(BaseEnvironmentScanUnit.DateModified)).Index(ColumnIndex++);
        }

        /// <summary>
        /// This is protected so derived mappings keep numbering where the base stopped instead of
        /// restarting at zero.
        /// </summary>
        protected int ColumnIndex { get => _columnIndex; set => _columnIndex = value; }
    }
}
