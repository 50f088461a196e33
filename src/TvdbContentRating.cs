/*
 * One content rating of an item, with the three-letter country it applies to.
 */
namespace Tvdb
{
    public class TvdbContentRating
    {
        public string name { get; set; }
        public string country { get; set; }
    }
}
