/*
 * Describes a paging request for data contract serialization: an ordered list of sort columns,
 * each pairing a column name with a direction, plus an optional page number and page size.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace mireza.Common.Database
{
    [DataContract]
    public class Paging
    {
        /// <summary>
        /// Starts as an empty list so callers can add sort columns straight away; the setter
        /// accepts any list, null included.
        /// </summary>
        private List<SortColumn> _sortColumn = new List<SortColumn>();

        public Paging()
        {
        }

        [DataMember]
        public List<SortColumn> SortColumns
        {
            get => _sortColumn;
            set => _sortColumn = value;
        }

        /// <summary>
        /// Both page fields are nullable, so an unset value stays distinct from zero.
        /// </summary>
        [DataMember]
        public int? PageNumber { get; set; }

        [DataMember]
        public int? PageSize { get; set; }
    }

    [DataContract]
    public class SortColumn
    {
        private string _columnName;

        private SortDirection _sortDirection;

        public SortColumn()
        {
        }

        [DataMember]
        public string ColumnName
        {
            get => _columnName;
            set => _columnName = value;
        }

        [DataMember]
        public SortDirection SortDirection
        {
            get => _sortDirection;
            set => _sortDirection = value;
        }
    }

    [DataContract]
    public enum SortDirection
    {
        [EnumMember]
        Asc,

        [EnumMember]
        Desc,

        // Other names callers give the same orders.
        Ascending = Asc,
        Descending = Desc
    }
}
