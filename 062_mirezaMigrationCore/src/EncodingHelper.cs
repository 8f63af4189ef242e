/*
 * Builds, once in the static constructor, a lookup of every encoding name the runtime reports,
 * lowercased as both key and value, so a charset name can be checked or normalised by a lowercase
 * lookup. The whole table can be replaced through CharSets.
 */
using System.Collections.Generic;
using System.Text;

namespace mireza.Migration.Core
{
    public class EncodingHelper
    {
        private static Dictionary<string, string> _charSets;

        static EncodingHelper()
        {
            _charSets = new Dictionary<string, string>();

            foreach (var item in Encoding.GetEncodings())
            {
                // Indexer assignment makes names that collide after lowercasing overwrite each
                // other instead of throwing.
                _charSets[item.Name.ToLowerInvariant()] = item.Name.ToLowerInvariant();
            }
        }

        public EncodingHelper() { }

        public static Dictionary<string, string> CharSets
        {
            get => _charSets;
            set => _charSets = value;
        }
    }
}
