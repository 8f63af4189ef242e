/*
 * Json.NET binding types for a paged JSON list of views in the OData verbose shape. Data is the
 * root, and its "d" object (D) holds the "results" array and the "__next" value. Each Result is
 * one view, with a nested ViewFields block and a ContentTypeId block. Every property is matched to
 * JSON by its JsonProperty name, not by its C# name. The Metadata classes only carry the
 * "__metadata" objects that appear at each level.
 */
using Newtonsoft.Json;

namespace mireza.Migration.Core
{
    public class SharePointViewCollection
    {
        /// <summary>
        /// Wraps the view's content type id: the id itself arrives as "StringValue" inside an
        /// object, not as a bare string.
        /// </summary>
        public class ContentTypeId
        {
            [JsonProperty("__metadata")]
            public Metadata4 Metadata { get; set; }
            [JsonProperty("StringValue")]
            public string StringValue { get; set; }
        }

        /// <summary>
        /// One page of views: Results holds the views on this page, and Next carries the "__next"
        /// value.
        /// </summary>
        public class D
        {
            [JsonProperty("results")]
            public System.Collections.Generic.List<Result> Results { get; set; }
            /// <summary>
            /// Stays null when the JSON has no "__next" property, so a null here means the page
            /// carries no continuation link.
            /// </summary>
            [JsonProperty("__next")]
            public string Next { get; set; }
        }

        /// <summary>
        /// Root type to deserialize into; its only member maps the top-level "d" wrapper.
        /// </summary>
        public class Data
        {
            [JsonProperty("d")]
            public D D { get; set; }
        }

        /// <summary>
        /// Expects an object with a "results" array inside it, so a bare JSON array under "Items"
        /// will not bind to this type.
        /// </summary>
        public class Items
        {
            [JsonProperty("__metadata")]
            public Metadata3 Metadata { get; set; }
            [JsonProperty("results")]
            public System.Collections.Generic.List<string> Results { get; set; }
        }

        /// <summary>
        /// Has the same id/uri/type shape as Metadata2; the two are kept as separate types for
        /// Result and ViewFields respectively.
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

        public class Metadata2
        {
            [JsonProperty("id")]
            public string Id { get; set; }
            [JsonProperty("uri")]
            public string Uri { get; set; }
            [JsonProperty("type")]
            public string Type { get; set; }
        }

        /// <summary>
        /// Has the same type-only shape as Metadata4; this one belongs to Items and the other to
        /// ContentTypeId.
        /// </summary>
        public class Metadata3
        {
            [JsonProperty("type")]
            public string Type { get; set; }
        }

        public class Metadata4
        {
            [JsonProperty("type")]
            public string Type { get; set; }
        }

        /// <summary>
        /// One view record. The bool and int properties are non-nullable, so a missing property
        /// leaves false or 0, while an explicit JSON null for them makes Json.NET fail the
        /// conversion.
        /// </summary>
        public class Result
        {
            [JsonProperty("__metadata")]
            public Metadata Metadata { get; set; }
            [JsonProperty("ViewFields")]
            public ViewFields ViewFields { get; set; }
            [JsonProperty("Aggregations")]
            public string Aggregations { get; set; }
            [JsonProperty("AggregationsStatus")]
            public string AggregationsStatus { get; set; }
            [JsonProperty("BaseViewId")]
            public string BaseViewId { get; set; }
            [JsonProperty("ContentTypeId")]
            public ContentTypeId ContentTypeId { get; set; }
            [JsonProperty("DefaultView")]
            public bool DefaultView { get; set; }
            [JsonProperty("DefaultViewForContentType")]
            public bool DefaultViewForContentType { get; set; }
            [JsonProperty("EditorModified")]
            public bool EditorModified { get; set; }
            [JsonProperty("Formats")]
            public string Formats { get; set; }
            [JsonProperty("Hidden")]
            public bool Hidden { get; set; }
            [JsonProperty("HtmlSchemaXml")]
            public string HtmlSchemaXml { get; set; }
            [JsonProperty("Id")]
            public string Id { get; set; }
            [JsonProperty("ImageUrl")]
            public string ImageUrl { get; set; }
            [JsonProperty("IncludeRootFolder")]
            public bool IncludeRootFolder { get; set; }
            [JsonProperty("ViewJoins")]
            public string ViewJoins { get; set; }
            [JsonProperty("JSLink")]
            public string JSLink { get; set; }
            [JsonProperty("ListViewXml")]
            public string ListViewXml { get; set; }
            [JsonProperty("Method")]
            public string Method { get; set; }
            [JsonProperty("MobileDefaultView")]
            public bool MobileDefaultView { get; set; }
            [JsonProperty("MobileView")]
            public bool MobileView { get; set; }
            /// <summary>
            /// Typed object so that any JSON value binds here without conversion: primitives come
            /// through as primitives and nested objects or arrays as Json.NET tokens.
            /// </summary>
            [JsonProperty("ModerationType")]
            public object ModerationType { get; set; }
            [JsonProperty("OrderedView")]
            public bool OrderedView { get; set; }
            [JsonProperty("Paged")]
            public bool Paged { get; set; }
            [JsonProperty("PersonalView")]
            public bool PersonalView { get; set; }
            [JsonProperty("ViewProjectedFields")]
            public string ViewProjectedFields { get; set; }
            [JsonProperty("ViewQuery")]
            public string ViewQuery { get; set; }
            [JsonProperty("ReadOnlyView")]
            public bool ReadOnlyView { get; set; }
            [JsonProperty("RequiresClientIntegration")]
            public bool RequiresClientIntegration { get; set; }
            /// <summary>
            /// RowLimit and Scope must arrive as integers, or as strings Json.NET can convert to
            /// int.
            /// </summary>
            [JsonProperty("RowLimit")]
            public int RowLimit { get; set; }
            [JsonProperty("Scope")]
            public int Scope { get; set; }
            [JsonProperty("ServerRelativeUrl")]
            public string ServerRelativeUrl { get; set; }
            /// <summary>
            /// Typed object, like ModerationType, so null or any other JSON shape is accepted as
            /// is.
            /// </summary>
            [JsonProperty("StyleId")]
            public object StyleId { get; set; }
            [JsonProperty("Threaded")]
            public bool Threaded { get; set; }
            [JsonProperty("Title")]
            public string Title { get; set; }
            [JsonProperty("Toolbar")]
            public string Toolbar { get; set; }
            [JsonProperty("ToolbarTemplateName")]
            public object ToolbarTemplateName { get; set; }
            [JsonProperty("ViewType")]
            public string ViewType { get; set; }
            [JsonProperty("ViewData")]
            public string ViewData { get; set; }
        }

        /// <summary>
        /// The view's field block, holding its XML schema as a raw string plus the Items list.
        /// </summary>
        public class ViewFields
        {
            [JsonProperty("__metadata")]
            public Metadata2 Metadata { get; set; }
            [JsonProperty("SchemaXml")]
            public string SchemaXml { get; set; }
            [JsonProperty("Items")]
            public Items Items { get; set; }
        }
    }
}
