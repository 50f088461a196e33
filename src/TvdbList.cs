/*
 * One list that a series belongs to.
 */
namespace Tvdb
{
    public class TvdbList
    {
        public int id { get; set; }
        public string name { get; set; }
    }
}
