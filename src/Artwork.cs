/*
 * One artwork record of an item: its URLs, language, type code, score and size, and the season it
 * belongs to, if any.
 */
namespace Tvdb
{
    public class Artwork
    {
        public string image { get; set; }
        public string thumbnail { get; set; }
        public string language { get; set; }
        public int type { get; set; }
        public double score { get; set; }
        public int width { get; set; }
        public int height { get; set; }
        public int? seasonId { get; set; }
    }
}
