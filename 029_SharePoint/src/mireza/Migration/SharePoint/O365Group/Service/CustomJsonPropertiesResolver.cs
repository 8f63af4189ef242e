/*
 * Newtonsoft.Json contract resolver that keeps the default property mapping but stops chosen
 * properties from being written. It checks each property the base resolver creates against the
 * names given at construction, and gives every match a ShouldSerialize predicate that always
 * returns false.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace mireza.Migration.SharePoint.O365Group.Service
{
    public class CustomJsonPropertiesResolver : DefaultContractResolver
    {
        #region Private Members

        private readonly HashSet<string> _propertiesToIgnore;

        #endregion Private Members

        #region Constructor

        public CustomJsonPropertiesResolver(IEnumerable<string> propNamesToIgnore)
        {
            // Exact duplicate names collapse into one entry, and a null sequence makes the HashSet
            // constructor throw.
            _propertiesToIgnore = new HashSet<string>(propNamesToIgnore);
        }

        #endregion Constructor

        #region Protected

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var jsonProperty = base.CreateProperty(member, memberSerialization);

            // Matching is a linear scan that ignores case, so "id" also suppresses "Id"; the set's
            // own comparer is not used for the lookup.
            if (_propertiesToIgnore.Any(p => string.Compare(p, jsonProperty.PropertyName, System.StringComparison.InvariantCultureIgnoreCase) == 0))
            {
                jsonProperty.ShouldSerialize = _ => false;
            }

            return jsonProperty;
        }

        #endregion Protected
    }
}
