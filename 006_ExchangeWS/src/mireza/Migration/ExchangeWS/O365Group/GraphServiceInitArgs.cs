namespace mireza.Migration.ExchangeWS.O365Group
{
    /// <summary>
    ///     Command settings initializes dependency in service initialization
    /// </summary>
    public class GraphServiceInitArgs
    {
        /// <summary>
        ///     Constructor GraphServiceInitArgs class
        /// </summary>
        /// <param name="isExport">Specifies if run is Export</param>
        /// <param name="pageSize">OneDrive page size</param>
        public GraphServiceInitArgs(bool isExport, int pageSize)
        {
            // Page size is stored as given; zero or negative values are not rejected here.
            SetPageSize(pageSize);
            SetIsExport(isExport);
        }

        /// <summary>
        ///     Gets page size while reading Onedrive file
        /// </summary>
        public int PageSize { get; private set; }

        /// <summary>
        ///     Set OneDrive page size
        /// </summary>
        /// <param name="pageSize">Page Size</param>
        private void SetPageSize(int pageSize)
        {
            PageSize = pageSize;
        }

        /// <summary>
        ///     Gets if run is Export to decide on throttling 
        /// </summary>
        public bool IsExport { get; private set; }

        /// <summary>
        /// Setters are private, so both values are fixed once the constructor returns.
        /// </summary>
        private void SetIsExport(bool isExport)
        {
            IsExport = isExport;
        }
    }
}
