/*
 * Describes an item's status record as deserialized, with its id and name.
 */
namespace Tvdb
{
    public class TvdbStatus
    {
        public int id { get; set; }
        public string name { get; set; }
        public string recordType { get; set; }
        public bool keepUpdated { get; set; }
    }
}
