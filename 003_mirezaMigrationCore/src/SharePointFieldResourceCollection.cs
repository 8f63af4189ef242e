/*
 * Maps the nested JSON of a list of field definitions onto plain classes through Newtonsoft.Json
 * attributes. Deserialization starts at Data, whose "d" object (D) holds a "results" array of
 * Result entries and an optional "__next" string. Each Result describes one field: its general
 * flags and names, a "__metadata" block, deferred links for its title and description resources,
 * and type-specific settings. The classes hold no logic or shared state, so they can be filled in
 * any order by the serializer.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace mireza.Migration.Core
{
    public class SharePointFieldResourceCollection
    {
        /// <summary>
        /// Identity block read from each result's "__metadata" object: an id, a uri and a type
        /// string.
        /// </summary>
        public class Metadata
        {
            [JsonProperty("id")]
            public string Id { get; set; }

            [JsonProperty("uri")]
            public string Uri { get; set; }

            [JsonProperty("type")]
            public string Type { get; set; }
        }

        /// <summary>
        /// Holds only the "uri" of a "__deferred" link; the linked content is not part of this
        /// shape.
        /// </summary>
        public class Deferred
        {
            [JsonProperty("uri")]
            public string Uri { get; set; }
        }

        public class DescriptionResource
        {
            [JsonProperty("__deferred")]
            public Deferred Deferred { get; set; }
        }

        /// <summary>
        /// Same single-property shape as Deferred, used by TitleResource.
        /// </summary>
        public class Deferred2
        {
            [JsonProperty("uri")]
            public string Uri { get; set; }
        }

        public class TitleResource
        {
            [JsonProperty("__deferred")]
            public Deferred2 Deferred { get; set; }
        }

        /// <summary>
        /// One field definition. Any key missing from its JSON leaves the property at its default:
        /// false for bool, 0 for int, null for strings and objects. A JSON null on a bool or int
        /// property makes Newtonsoft.Json throw, because those types are not nullable.
        /// </summary>
        public class Result
        {
            [JsonProperty("__metadata")]
            public Metadata Metadata { get; set; }

            [JsonProperty("DescriptionResource")]
            public DescriptionResource DescriptionResource { get; set; }

            [JsonProperty("TitleResource")]
            public TitleResource TitleResource { get; set; }

            [JsonProperty("AutoIndexed")]
            public bool AutoIndexed { get; set; }

            [JsonProperty("CanBeDeleted")]
            public bool CanBeDeleted { get; set; }

            /// <summary>
            /// Typed as object so that a string, number or null can all be accepted without a type
            /// mismatch.
            /// </summary>
            [JsonProperty("DefaultValue")]
            public object DefaultValue { get; set; }

            [JsonProperty("Description")]
            public string Description { get; set; }

            [JsonProperty("Direction")]
            public string Direction { get; set; }

            [JsonProperty("EnforceUniqueValues")]
            public bool EnforceUniqueValues { get; set; }

            [JsonProperty("EntityPropertyName")]
            public string EntityPropertyName { get; set; }

            [JsonProperty("Filterable")]
            public bool Filterable { get; set; }

            [JsonProperty("FromBaseType")]
            public bool FromBaseType { get; set; }

            [JsonProperty("Group")]
            public string Group { get; set; }

            [JsonProperty("Hidden")]
            public bool Hidden { get; set; }

            /// <summary>
            /// Kept as a string rather than a Guid, so the value is stored as the JSON gives it.
            /// </summary>
            [JsonProperty("Id")]
            public string Id { get; set; }

            [JsonProperty("Indexed")]
            public bool Indexed { get; set; }

            [JsonProperty("InternalName")]
            public string InternalName { get; set; }

            [JsonProperty("JSLink")]
            public string JSLink { get; set; }

            [JsonProperty("ReadOnlyField")]
            public bool ReadOnlyField { get; set; }

            [JsonProperty("Required")]
            public bool Required { get; set; }

            [JsonProperty("SchemaXml")]
            public string SchemaXml { get; set; }

            [JsonProperty("Scope")]
            public string Scope { get; set; }

            [JsonProperty("Sealed")]
            public bool Sealed { get; set; }

            [JsonProperty("Sortable")]
            public bool Sortable { get; set; }

            [JsonProperty("StaticName")]
            public string StaticName { get; set; }

            [JsonProperty("Title")]
            public string Title { get; set; }

            /// <summary>
            /// Numeric kind of the field; TypeAsString carries the matching text form.
            /// </summary>
            [JsonProperty("FieldTypeKind")]
            public int FieldTypeKind { get; set; }

            [JsonProperty("TypeAsString")]
            public string TypeAsString { get; set; }

            [JsonProperty("TypeDisplayName")]
            public string TypeDisplayName { get; set; }

            [JsonProperty("TypeShortDescription")]
            public string TypeShortDescription { get; set; }

            /// <summary>
            /// Declared as object, as are DefaultValue and ValidationMessage, so any JSON token
            /// type can be held.
            /// </summary>
            [JsonProperty("ValidationFormula")]
            public object ValidationFormula { get; set; }

            [JsonProperty("ValidationMessage")]
            public object ValidationMessage { get; set; }

            /// <summary>
            /// From here down the properties are type-specific; when a field's JSON lacks them they
            /// keep their defaults.
            /// </summary>
            [JsonProperty("AllowHyperlink")]
            public bool AllowHyperlink { get; set; }

            [JsonProperty("AppendOnly")]
            public bool AppendOnly { get; set; }

            [JsonProperty("NumberOfLines")]
            public int NumberOfLines { get; set; }

            [JsonProperty("RestrictedMode")]
            public bool RestrictedMode { get; set; }

            [JsonProperty("RichText")]
            public bool RichText { get; set; }

            [JsonProperty("WikiLinking")]
            public bool WikiLinking { get; set; }

            [JsonProperty("Formula")]
            public string Formula { get; set; }

            [JsonProperty("LookupList")]
            public string LookupList { get; set; }
        }

        public class D
        {
            /// <summary>
            /// Null if the "results" key is absent, and an empty list if the array is empty.
            /// </summary>
            [JsonProperty("results")]
            public List<Result> Results { get; set; }

            /// <summary>
            /// Stays null when the JSON has no "__next" key.
            /// </summary>
            [JsonProperty("__next")]
            public string Next { get; set; }
        }

        /// <summary>
        /// Root type to deserialize into; its one property reads the top-level "d" object.
        /// </summary>
        public class Data
        {
            [JsonProperty("d")]
            public D D { get; set; }
        }



    }
}
