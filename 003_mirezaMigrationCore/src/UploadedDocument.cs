/*
 * A plain data holder with four properties, each reading and writing its own private field without
 * checks: file name, document URI, id and an existence flag.
 */
namespace mireza.Migration.Core
{
    public class UploadedDocument
    {
        private string fileName1;
        private string documentUri;
        private string id;
        private bool isExist;

        public string FileName { get => fileName1; set => fileName1 = value; }
        public string DocumentUri { get => documentUri; set => documentUri = value; }
        public string Id { get => id; set => id = value; }
        public bool IsExist { get => isExist; set => isExist = value; }
    }
}
