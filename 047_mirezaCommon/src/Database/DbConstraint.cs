/*
 * Mutable holder for a constraint made of a name, a value, a comparison operator and an optional
 * collating sequence. It also defines string constants for the four operators and one collating
 * sequence name.
 */
using NLog;

namespace mireza.Common.Database
{
    public class DbConstraint
    {
        public const string OperatorEqual = "=";
        public const string OperatorNotEqual = "<>";
        public const string OperatorGreaterThan = ">";
        public const string OperatorLessThan = "<";

        public const string CollatingSequenceNoCase = "NOCASE";

        /// <summary>
        /// A new constraint compares with "=" until Operator is set. Name, Value and
        /// CollatingSequence start as null.
        /// </summary>
        private string _operator = OperatorEqual;

        private string _name;
        private object _value;
        private string _collatingSequence;

        public DbConstraint()
        { }

        public string Name
        {
            get => _name;
            set => _name = value;
        }

        public object Value
        {
            get => _value;
            set => _value = value;
        }

        public string CollatingSequence
        {
            get => _collatingSequence;
            set => _collatingSequence = value;
        }

        public string Operator
        {
            get => _operator;
            set => _operator = value;
        }
    }
}
