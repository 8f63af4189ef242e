/*
 * Holds four fun-content settings mapped to JSON under camelCase property names; each is nullable,
 * so a setting missing from the JSON stays null instead of taking a default.
 */
using System.Text.Json.Serialization;

namespace mireza.Migration.Core
{
    public class FunSettings
    {
        private bool? allowGiphy;
        private string giphyContentRating;
        private bool? allowStickersAndMemes;
        private bool? allowCustomMemes;

        public FunSettings()
        {
        }

        [JsonPropertyName("allowGiphy")]
        public bool? AllowGiphy { get => allowGiphy; set => allowGiphy = value; }

        /// <summary>
        /// Kept as free text; no rating values are checked here.
        /// </summary>
        [JsonPropertyName("giphyContentRating")]
        public string GiphyContentRating { get => giphyContentRating; set => giphyContentRating = value; }

        [JsonPropertyName("allowStickersAndMemes")]
        public bool? AllowStickersAndMemes { get => allowStickersAndMemes; set => allowStickersAndMemes = value; }

        [JsonPropertyName("allowCustomMemes")]
        public bool? AllowCustomMemes { get => allowCustomMemes; set => allowCustomMemes = value; }
    }
}
