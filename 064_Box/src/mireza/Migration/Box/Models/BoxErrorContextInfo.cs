/*
 * Holds the errors deserialized from a JSON "errors" array and flattens them into one string.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace mireza.Migration.Box.Models
{
    public class BoxErrorContextInfo
    {
        private IList<BoxError> _errors;

        [JsonProperty(PropertyName = "errors")]
        public IList<BoxError> Errors
        {
            get { return _errors; }

            set { _errors = value; }
        }

        public override string ToString()
        {
            // With two errors that print as "a" and "b", this gives "a :: b"; an empty list gives
            // an empty string, and a null list makes Select throw.
            return string.Join(" :: ", Errors.Select(e => e.ToString()));
        }
    }
}
