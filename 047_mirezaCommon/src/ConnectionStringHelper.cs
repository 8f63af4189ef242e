/*
 * Parses a semicolon-separated key=value string into an ordered list of two-element arrays, lets
 * callers read, add, change or remove entries by case-insensitive key, and writes the list back
 * out as a string. Parse is a character state machine run once by the private constructor, which
 * is reached through Get. Every other member works on the shared _keys list in place. Entry order
 * and duplicate keys from the input are kept, while lookups, updates and removals act only on the
 * first match.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace mireza.Common
{
    public class ConnectionStringHelper
    {
        /// <summary>
        /// Each entry is { key, value }. Parsed values are never null, but AddOrUpdate can store a
        /// null value.
        /// </summary>
        private readonly List<string[]> _keys;
        /// <summary>
        /// Keys are matched using invariant culture rules with case ignored, so "Server" and
        /// "SERVER" refer to the same entry.
        /// </summary>
        private readonly System.StringComparison _cmp = System.StringComparison.InvariantCultureIgnoreCase;

        private ConnectionStringHelper(string connectionString)
        {
            ThrowIf.Argument.IsNull(connectionString, nameof(connectionString));
            _keys = Parse(connectionString);
        }

        public static ConnectionStringHelper Get(string connectionString)
        {
            return new ConnectionStringHelper(connectionString);
        }

        public int Count => _keys.Count;

        /// <summary>
        /// Quote characters are kept in the value, and a ';' between quotes stays part of it. For
        /// example, "Data Source=\"a;b\";Mode=ro" yields { "Data Source", "\"a;b\"" } and { "Mode",
        /// "ro" }. Spaces are not trimmed.
        /// </summary>
        private List<string[]> Parse(string connectionString)
        {
            var list = new List<string[]>();

            var state = ConnectionStringParsingState.ReadingKey;

            var currentKey = new StringBuilder();
            var currentValue = new StringBuilder();
            foreach (var c in connectionString)
            {
                switch (state)
                {
                    case ConnectionStringParsingState.ReadingKey:
                        switch (c)
                        {
                            // Only the first '=' ends the key. Any later '=' is appended to the
                            // value, since ReadingValue has no case for it.
                            case '=':
                                state = ConnectionStringParsingState.ReadingValue;
                                break;
                            // A key with no '=' is stored with an empty value, and the state
                            // remains ReadingKey.
                            case ';':
                                AddKeyValue(currentKey, currentValue, list);
                                break;
                            default:
                                currentKey.Append(c);
                                break;
                        }

                        break;
                    case ConnectionStringParsingState.ReadingValue:
                        switch (c)
                        {
                            case '\"':
                                state = ConnectionStringParsingState.ReadingQuotedValueDouble;
                                currentValue.Append(c);
                                break;
                            case '\'':
                                state = ConnectionStringParsingState.ReadingQuotedValueSingle2;
                                currentValue.Append(c);
                                break;
                            case ';':
                                state = ConnectionStringParsingState.ReadingKey;
                                AddKeyValue(currentKey, currentValue, list);
                                break;
                            default:
                                currentValue.Append(c);
                                break;
                        }
                        break;
                    // This state is reached only after a closing quote. From here, anything up to
                    // the next ';' is appended as-is, including further quote characters.
                    case ConnectionStringParsingState.ReadingQuotedValueSingle:
                        if (c == ';')
                        {
                            state = ConnectionStringParsingState.ReadingKey;
                            AddKeyValue(currentKey, currentValue, list);
                            break;
                        }

                        currentValue.Append(c);
                        break;
                    case ConnectionStringParsingState.ReadingQuotedValueDouble:
                        if (c == '\"')
                        {
                            state = ConnectionStringParsingState.ReadingQuotedValueSingle;
                            currentValue.Append(c);
                            break;
                        }

                        currentValue.Append(c);
                        break;
                    case ConnectionStringParsingState.ReadingQuotedValueSingle2:
                        if (c == '\'')
                        {
                            state = ConnectionStringParsingState.ReadingQuotedValueSingle;
                            currentValue.Append(c);
                            break;
                        }

                        currentValue.Append(c);
                        break;
                }
            }

            // Flushes the last entry, since the input need not end with ';'. An empty input or a
            // trailing ';' leaves an empty key here, which AddKeyValue discards.
            AddKeyValue(currentKey, currentValue, list);

            return list;
        }

        private void AddKeyValue(StringBuilder currentKey, StringBuilder currentValue, List<string[]> list)
        {
            // An entry with an empty key, such as one from "=x" or ";;", is dropped along with its
            // value. Both builders are cleared so the next entry starts fresh.
            if (currentKey.Length == 0 || currentKey.Equals(";"))
            {
                currentKey.Clear();
                currentValue.Clear();
                return;
            }

            if (currentValue.Length > 0)
            {
                list.Add(new[] { currentKey.ToString(), currentValue.ToString() });
            }
            else
            {
                list.Add(new[] { currentKey.ToString(), "" });
            }

            currentKey.Clear();
            currentValue.Clear();
        }

        /// <summary>
        /// Joins entries with ';' and adds no spaces. A key with an empty value is written as
        /// "key=", and only a null value, set through AddOrUpdate, leaves out the '='.
        /// </summary>
        public string GetConnectionString()
        {
            var sb = new StringBuilder();
            var joiner = "";
            foreach (var keyValue in _keys)
            {
                sb.Append(joiner + keyValue[0]);
                if ((keyValue[1] != null))
                {
                    sb.Append("=" + keyValue[1]);
                }

                joiner = ";";
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns the value of the first case-insensitive match. If nothing matches, it sets the
        /// value to null and returns false.
        /// </summary>
        public bool TryGetValue(string keyName, out string value)
        {
            foreach (var keyValue in _keys)
            {
                if (string.Equals(keyValue[0], keyName, _cmp))
                {
                    value = keyValue[1];
                    return true;
                }
            }

            value = null;
            return false;
        }

        private bool TryGetKeyIndex(string keyName, out int index)
        {
            var currentIndex = 0;
            foreach (var keyValue in _keys)
            {
                if (string.Equals(keyValue[0], keyName, _cmp))
                {
                    index = currentIndex;
                    return true;
                }

                currentIndex++;
            }

            index = -1;
            return false;
        }

        /// <summary>
        /// Updates the first matching entry in place, keeping its original key spelling. If there
        /// is no match, it appends a new entry at the end.
        /// </summary>
        public void AddOrUpdate(string keyName, string value)
        {
            if (TryGetKeyIndex(keyName, out var index))
            {
                _keys[index][1] = value;
                return;
            }

            _keys.Add(new[] { keyName, value });
        }

        /// <summary>
        /// Removes only the first matching entry, so a later duplicate key stays. Unknown keys are
        /// ignored.
        /// </summary>
        public void Remove(string keyName)
        {
            if (TryGetKeyIndex(keyName, out var index))
            {
                _keys.RemoveAt(index);
            }
        }

        private enum ConnectionStringParsingState
        {
            ReadingKey,
            ReadingValue,
            ReadingQuotedValueSingle,
            ReadingQuotedValueDouble,
            ReadingQuotedValueSingle2
        }
    }
}
