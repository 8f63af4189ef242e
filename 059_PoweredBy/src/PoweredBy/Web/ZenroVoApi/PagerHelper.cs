namespace PoweredBy.Web.ZenroVoApi
{
    /// <summary>
    /// Helper class for paging.
    /// </summary>
    public static class PagerHelper
    {
        /// <summary>
        /// Normalizes the page number.
        /// </summary>
        /// <param name="pageNumber">The page number.</param>
        /// <returns>
        ///   <para>If parameter <paramref name="pageNumber"/> is less than or equal to 0, then value of 1 will be returned.</para>
        /// </returns>
        public static int NormalizePageNumber(int pageNumber)
        {
            // Makes page numbers 1-based, so 0 and negative values both select the first page.
            if (pageNumber <= 0)
            {
                pageNumber = 1;
            }

            return pageNumber;
        }

        /// <summary>
        /// Normalized the page size.
        /// </summary>
        /// <param name="pageSize">Size of the page.</param>
        /// <returns>
        ///   <para>If parameter <paramref name="pageSize"/> is less than or equal to 0, then value of 1 will be returned.</para>
        /// </returns>
        public static int NormalizePageSize(int pageSize)
        {
            // Keeps the page size at 1 or more, so it can be used as a divisor in
            // CalculateTotalPages.
            if (pageSize <= 0)
            {
                pageSize = 1;
            }

            return pageSize;
        }

        /// <summary>
        /// Calculate total pages.
        /// </summary>
        /// <param name="totalCount">The total count.</param>
        /// <param name="pageSize">Size of the page.</param>
        /// <returns>Number of total pages.</returns>
        public static int CalculateTotalPages(int totalCount, int pageSize)
        {
            // total pages that provide calculation.
            var totalPages = 0;

            // Zero items give zero pages. A pageSize of 0 throws DivideByZeroException, so
            // normalize it first.
            if (totalCount != 0)
            {
                totalPages = totalCount / pageSize;

                // Rounds up for a partial last page: 25 items at size 10 gives 2 pages plus 1, so
                // 3 pages.
                if (totalCount % pageSize > 0)
                {
                    totalPages++;
                }
            }

            return totalPages;
        }
    }
}
