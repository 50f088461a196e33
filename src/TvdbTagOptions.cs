/*
 * Holds one tag option entry from the database JSON: its id, the tag it belongs to, and its names.
 */
namespace Tvdb
{
    public class TvdbTagOptions
    {
        public int id { get; set; }
        public int tag { get; set; }
        public string tagName { get; set; }
        public string name { get; set; }
        public object helpText { get; set; }
    }
}
