/*
 * Newtonsoft.Json shapes for attachment content, made of a summary, text and a list of sections,
 * where each section carries text, titles, activity fields and two flags.
 */
namespace mireza.Migration.SharePoint.Common.Models
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    public class AttachmentContent
    {
        public class Content
        {
            [JsonProperty("summary")]
            public string Summary { get; set; }

            [JsonProperty("text")]
            public string Text { get; set; }

            [JsonProperty("sections")]
            public IList<Section> Sections { get; set; }
        }

        public class Section
        {
            [JsonProperty("text")]
            public string Text { get; set; }

            [JsonProperty("title")]
            public string Title { get; set; }

            [JsonProperty("activityTitle")]
            public string ActivityTitle { get; set; }

            [JsonProperty("activitySubtitle")]
            public string ActivitySubtitle { get; set; }

            [JsonProperty("activityText")]
            public string ActivityText { get; set; }

            /// <summary>
            /// A missing markdown or startGroup property leaves the flag false.
            /// </summary>
            [JsonProperty("markdown")]
            public bool Markdown { get; set; }

            [JsonProperty("startGroup")]
            public bool StartGroup { get; set; }
        }
    }
}
