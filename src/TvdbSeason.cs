/*
 * Plain data shapes for a season and a season type, with property names that match the JSON keys.
 */
using System.Collections.Generic;

namespace Tvdb
{
    public class TvdbSeason
    {
        public int id { get; set; }
        public int seriesId { get; set; }
        public TvdbType type { get; set; }
        public string name { get; set; }
        public int number { get; set; }
        public List<string> nameTranslations { get; set; }
        public List<string> overviewTranslations { get; set; }
        public string image { get; set; }
        /// <summary>
        /// This is nullable, so a missing or null imageType stays null rather than becoming 0.
        /// </summary>
        public int? imageType { get; set; }
        public List<Company> companies { get; set; }
    }

    /// <summary>
    /// Describes one season type, with both a name and an alternate name.
    /// </summary>
    public class TvdbSeasonType
    {
        public int id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public string alternateName { get; set; }
    }
}
