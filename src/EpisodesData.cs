/*
 * Shapes a paged episodes response: the episodes and characters under data, with paging counts
 * inherited from BasedPagedTvdbResponse.
 */
using System.Collections.Generic;

namespace Tvdb
{
    public class EpisodesData
    {
        public List<TvdbEpisode> episodes { get; set; } = new List<TvdbEpisode>();

        public List<Character> characters { get; set; } = new List<Character>();
    }

    public class EpisodesResponse : BasedPagedTvdbResponse
    {
        public EpisodesData data { get; set; } = new EpisodesData();
    }
}
