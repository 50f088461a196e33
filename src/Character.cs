/*
 * One character record: the role, the person who plays it and their picture, the person's type,
 * its sort order, and the episode it belongs to when it is a guest role.
 */
namespace Tvdb
{
    public class Character
    {
        public string name { get; set; }
        public int peopleId { get; set; }
        public int? episodeId { get; set; }
        public string peopleType { get; set; }
        public string personName { get; set; }
        public string personImgURL { get; set; }
        public string image { get; set; }
        public int sort { get; set; }
    }
}
