/*
 * Holds the status envelope shared by the database's JSON responses, plus the paging counts that
 * paged responses add.
 */
using System;

namespace Tvdb
{
    public class BaseTvdbResponse
    {
        public string status { get; set; }
        public string message { get; set; }

        /// <summary>
        /// Any status other than success, compared without case and including a null status, throws
        /// with the status and message in its text; EnsureToken calls this before it reads the
        /// token.
        /// </summary>
        public void ThrowIfNotSuccessful()
        {
            if (!string.Equals(status, "success", StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception(string.Format("Request not successful. Status: {0}, Message: {1}", status, message));
            }
        }
    }

    public class TvdbLinks
    {
        public int total_items { get; set; }
        public int page_size { get; set; }
    }

    public class BasedPagedTvdbResponse : BaseTvdbResponse
    {
        /// <summary>
        /// Starts as an empty object, so a response built without links still exposes zero counts.
        /// </summary>
        public TvdbLinks links { get; set; } = new TvdbLinks();
    }
}
