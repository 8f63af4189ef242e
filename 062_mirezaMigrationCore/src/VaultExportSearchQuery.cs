/*
 * Holds the fields of one saved search query as plain get/set properties with no checks or side
 * effects, and renders them as one line of text for logging.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using mireza.Common;
using CsvHelper.Configuration.Attributes;
using Newtonsoft.Json;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Google Vault saved query type
    /// </summary>
    public class VaultExportSearchQuery
    {
        private string _id;
        private DateTime _startDate;
        /// <summary>
        /// The end date is nullable, so a query may have no end; ToString then prints nothing after
        /// its label.
        /// </summary>
        private DateTime? _endDate;
        private string _timeZone;
        private string _searchTerm;
        private string _account;
        private string _corpus;
        private string _searchMethod;
        private string _dataScope;
        private DateTime _dateCreated;

        /// <summary>
        /// Leaves every string null and both non-nullable DateTime fields at DateTime.MinValue
        /// until they are set.
        /// </summary>
        public VaultExportSearchQuery()
        {
        }

        /// <summary>
        /// id of this export
        /// </summary>
        public string Id
        {
            get
            {
                return _id;
            }
            set {
                _id = value;
            }
        }

        public DateTime StartDate
        {
            get
            {
                return _startDate;
            }
            set {
                _startDate = value;
            }
        }

        public DateTime? EndDate
        {
            get
            {
                return _endDate;
            }
            set {
                _endDate = value;
            }
        }

        public string TimeZone
        {
            get
            {
                return _timeZone;
            }
            set {
                _timeZone = value;
            }
        }

        public string SearchTerm
        {
            get
            {
                return _searchTerm;
            }
            set {
                _searchTerm = value;
            }
        }

        public string Account
        {
            get
            {
                return _account;
            }
            set {
                _account = value;
            }
        }

        public string Corpus
        {
            get
            {
                return _corpus;
            }
            set {
                _corpus = value;
            }
        }

        public string SearchMethod
        {
            get
            {
                return _searchMethod;
            }
            set {
                _searchMethod = value;
            }
        }

        public string DataScope
        {
            get
            {
                return _dataScope;
            }
            set {
                _dataScope = value;
            }
        }

        public DateTime DateCreated
        {
            get
            {
                return _dateCreated;
            }
            set {
                _dateCreated = value;
            }
        }

        /// <summary>
        /// returns a string for logging purposes
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Each property is written as "Name: value " in a fixed order, with a trailing space
            // after the last one; for example, an Id of q1 starts the text with "Id: q1 ".
            StringBuilder builder = new StringBuilder();

            builder.AppendFormat("{0}: {1} ", nameof(Id), Id);
            builder.AppendFormat("{0}: {1} ", nameof(Account), Account);
            // DateTime values use the current culture's default format, so the same query can log
            // differently under different culture settings.
            builder.AppendFormat("{0}: {1} ", nameof(StartDate), StartDate);
            builder.AppendFormat("{0}: {1} ", nameof(EndDate), EndDate);
            builder.AppendFormat("{0}: {1} ", nameof(TimeZone), TimeZone);
            // Strings are inserted as they are; a null value leaves just the label followed by
            // spaces.
            builder.AppendFormat("{0}: {1} ", nameof(SearchTerm), SearchTerm);
            builder.AppendFormat("{0}: {1} ", nameof(Corpus), Corpus);
            builder.AppendFormat("{0}: {1} ", nameof(SearchMethod), SearchMethod);
            builder.AppendFormat("{0}: {1} ", nameof(DataScope), DataScope);
            return builder.ToString();
        }
    }
}
