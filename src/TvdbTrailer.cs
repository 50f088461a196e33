/*
 * One trailer of a movie: its URL and language.
 */
namespace Tvdb
{
    public class TvdbTrailer
    {
        public string url { get; set; }
        public string language { get; set; }
    }
}
