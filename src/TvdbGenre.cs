/*
 * Represents one genre of an item as deserialized, with its id, display name and slug.
 */
namespace Tvdb
{
    public class TvdbGenre
    {
        public int id { get; set; }
        public string name { get; set; }
        public string slug { get; set; }
    }
}
