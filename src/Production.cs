/*
 * One production company of a movie.
 */
namespace Tvdb
{
    public class Production
    {
        public int id { get; set; }
        public string name { get; set; }
    }
}
