/*
 * Wraps one episode's extended record under data, with the shared status envelope.
 */
namespace Tvdb
{
    public class ExtendedEpisodeInfoResponse : BaseTvdbResponse
    {
        public TvdbEpisode data { get; set; }
    }
}
