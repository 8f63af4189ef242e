/*
 * Classes that Newtonsoft.Json deserializes a paged SharePoint file and folder listing into.
 * ResponseEnvelope reads "d", which holds the results list and the "__next" link, and each
 * FileSystemEntry carries either File or Folder details plus its list item IDs. StringFieldHolder
 * stands apart as a holder of four strings reached through get and set methods.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

internal sealed class SharePointFileModels
{
    public sealed class FileSystemEntry
    {
        [JsonProperty("File")]
        public FileInfo File { get; set; }

        [JsonProperty("Folder")]
        public FolderInfo Folder { get; set; }

        /// <summary>
        /// Kept as the raw integer from the response, with no enum mapping.
        /// </summary>
        [JsonProperty("FileSystemObjectType")]
        public int FileSystemObjectType { get; set; }

        [JsonProperty("UniqueSourceRef")]
        public string UniqueSourceRef { get; set; }

        /// <summary>
        /// Read from a JSON property of exactly this name, together with UniqueSourceRef and
        /// FileHash.
        /// </summary>
        [JsonProperty("ZenroVoOriginId")]
        public string ZenroVoOriginId { get; set; }

        [JsonProperty("FileHash")]
        public string FileHash { get; set; }
    }

    public sealed class StringFieldHolder
    {
        /// <summary>
        /// These are private fields with no JsonProperty, so by default Newtonsoft.Json neither
        /// serializes nor fills them. They are only reached through the get and set methods.
        /// </summary>
        private string first;
        private string second;
        private string third;
        private string fourth;

        public string GetFirst()
        {
            return first;
        }

        public void SetFirst(string value)
        {
            first = value;
        }

        public string GetSecond()
        {
            return second;
        }

        public void SetSecond(string value)
        {
            second = value;
        }

        public string GetThird()
        {
            return third;
        }

        public void SetThird(string value)
        {
            third = value;
        }

        public string GetFourth()
        {
            return fourth;
        }

        public void SetFourth(string value)
        {
            fourth = value;
        }
    }

    public sealed class ResponseEnvelope
    {
        [JsonProperty("d")]
        public ResultCollection Data { get; set; }
    }

    public sealed class ResultCollection
    {
        [JsonProperty("results")]
        public List<FileSystemEntry> Results { get; set; }

        [JsonProperty("__next")]
        public string NextPageUrl { get; set; }
    }

    public sealed class FileInfo
    {
        [JsonProperty("ListItemAllFields")]
        public ListItemIdentity ListItemFields { get; set; }

        [JsonProperty("ServerRelativeUrl")]
        public string ServerRelativeUrl { get; set; }

        [JsonProperty("Length")]
        public long Length { get; set; }
    }

    public sealed class ListItemIdentity
    {
        /// <summary>
        /// The response can carry both "Id" and "ID". Each name fills its own property, so either
        /// one can be read.
        /// </summary>
        [JsonProperty("Id")]
        public int Id { get; set; }

        [JsonProperty("ID")]
        public int ItemIdentifier { get; set; }
    }

    public sealed class FolderInfo
    {
        [JsonProperty("Exists")]
        public bool Exists { get; set; }

        [JsonProperty("ItemCount")]
        public int ItemCount { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("ServerRelativeUrl")]
        public string ServerRelativeUrl { get; set; }

        [JsonProperty("UniqueId")]
        public string UniqueId { get; set; }

        [JsonProperty("ListItemAllFields")]
        public ListItemIdentity ListItemFields { get; set; }
    }
}
