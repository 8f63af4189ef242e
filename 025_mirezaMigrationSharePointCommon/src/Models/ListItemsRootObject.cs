using System.Collections.Generic;
using Newtonsoft.Json;

namespace mireza.Migration.SharePoint.Common
{
    /// <summary>
    /// One page of a library's items as the SharePoint REST API returns it (OData verbose:
    /// {"d": {"results": [...], "__next": "..."}}), with the file or folder of each item expanded.
    /// </summary>
    public class ListItemsRootObject
    {
        public Page d { get; set; }

        public class Page
        {
            public List<ListItem> results { get; set; }

            /// <summary>The url of the next page; null on the last one.</summary>
            public string __next { get; set; }
        }

        public class ListItem
        {
            /// <summary>0 file, 1 folder.</summary>
            public int FileSystemObjectType { get; set; }
            public string File_x0020_Type { get; set; }
            public string FileRef { get; set; }
            public string FileLeafRef { get; set; }
            public string UniqueId { get; set; }
            public ItemFile File { get; set; }
            public ItemFolder Folder { get; set; }
        }

        public class ItemFields
        {
            public int Id { get; set; }
        }

        public class ItemFile
        {
            public string ServerRelativeUrl { get; set; }
            public string UniqueId { get; set; }
            public long Length { get; set; }
            public FileProperties Properties { get; set; }
            public ItemFields ListItemAllFields { get; set; }
        }

        public class FileProperties
        {
            /// <summary>The braced id of the folder that holds the file.</summary>
            [JsonProperty("vti_x005f_parentid")]
            public string ParentId { get; set; }
        }

        public class ItemFolder
        {
            public string ServerRelativeUrl { get; set; }
            public string UniqueId { get; set; }
            public ItemFolder ParentFolder { get; set; }
            public ItemFields ListItemAllFields { get; set; }
        }
    }
}
