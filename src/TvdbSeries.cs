/*
 * Deserialization targets for a series record, with SeriesResponse wrapping a SeriesData in the
 * shared BaseTvdbResponse status envelope. Dates such as firstAired, lastAired, nextAired and
 * lastUpdated stay strings, so any caller that needs them as dates must parse them. The
 * collections from artworks through seasons start as empty lists. Aliases, trailers, lists, the
 * translation lists, tags, contentRatings and seasonTypes have no initializer and can be null.
 */
using System.Collections.Generic;

namespace Tvdb
{
    public class SeriesData
    {
        public int id { get; set; }
        public string name { get; set; }
        public string slug { get; set; }
        public string image { get; set; }
        public List<string> nameTranslations { get; set; }
        public List<string> overviewTranslations { get; set; }
        public List<TvdbAlias> aliases { get; set; }
        public string firstAired { get; set; }
        public string lastAired { get; set; }
        public string nextAired { get; set; }
        public double score { get; set; }
        public TvdbStatus status { get; set; }
        public string originalCountry { get; set; }
        public string originalLanguage { get; set; }
        public int defaultSeasonType { get; set; }
        public bool isOrderRandomized { get; set; }
        public string lastUpdated { get; set; }
        public int averageRuntime { get; set; }
        public List<object> trailers { get; set; }
        public List<TvdbList> lists { get; set; }
        public TvdbAirsDays airsDays { get; set; }
        public string airsTime { get; set; }
        public List<Artwork> artworks { get; set; } = new List<Artwork>();
        public List<Company> companies { get; set; } = new List<Company>();
        public List<TvdbGenre> genres { get; set; } = new List<TvdbGenre>();
        public List<RemoteId> remoteIds { get; set; } = new List<RemoteId>();
        /// <summary>
        /// These use the same Character type that GetPersonInfos filters by episodeId and people
        /// type.
        /// </summary>
        public List<Character> characters { get; set; } = new List<Character>();
        public List<TvdbSeason> seasons { get; set; } = new List<TvdbSeason>();
        public Translations translations { get; set; }
        public List<TvdbTagOptions> tags { get; set; }
        public List<TvdbContentRating> contentRatings { get; set; }
        public List<TvdbSeasonType> seasonTypes { get; set; }
    }

    public class SeriesResponse : BaseTvdbResponse
    {
        /// <summary>
        /// There is no initializer, so data is null unless the reply supplies it.
        /// </summary>
        public SeriesData data { get; set; }
    }
}
