/*
 * Holds an uploaded file's name and its relative path.
 */
namespace PoweredBy.Web.Models.Common
{
    public class FileUploadResultModel
    {
        public string FileName { get; set; }
        public string RelativePath { get; set; }
    }
}
