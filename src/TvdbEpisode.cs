/*
 * One episode record: its numbers in the requested season order, air date, run time, image,
 * remote ids, and, in the extended record, its characters and translations.
 */
using System.Collections.Generic;

namespace Tvdb
{
    public class TvdbEpisode
    {
        public int id { get; set; }
        public string name { get; set; }
        public string overview { get; set; }
        public int number { get; set; }
        public int seasonNumber { get; set; }
        public string aired { get; set; }
        public int? runtime { get; set; }
        public string image { get; set; }
        public List<RemoteId> remoteIds { get; set; }
        public List<Character> characters { get; set; }
        public Translations translations { get; set; }
    }
}
