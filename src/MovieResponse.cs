/*
 * Wraps one movie's record under data, with the shared status envelope.
 */
namespace Tvdb
{
    public class MovieResponse : BaseTvdbResponse
    {
        public MovieData data { get; set; }
    }
}
