/*
 * The top-level search reply, which adds the list of matches to the status carried by
 * BaseTvdbResponse.
 */
using System.Collections.Generic;

namespace Tvdb
{
    public class SearchResponseRoot : BaseTvdbResponse
    {
        public List<SearchResponseDatum> data { get; set; } = new List<SearchResponseDatum>();
    }
}
