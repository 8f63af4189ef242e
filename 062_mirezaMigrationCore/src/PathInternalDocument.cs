namespace mireza.Migration.Core
{
    using Org.BouncyCastle.OpenSsl;

    /// <summary>
    /// Simple class to correlate the path of an internal document to the internal document.
    /// </summary>
    public class PathInternalDocument
    {
        #region Public Constructors

        /// <summary>
        /// Pairs a path with its document; neither value is checked.
        /// </summary>
        public PathInternalDocument(string path, InternalDocument document)
        {
            Path = path;
            Document = document;
        }

        #endregion

        #region Public Properties

        public string Path { get; set; }
        public InternalDocument Document { get; set; }

        #endregion
    }
}
