/*
 * Declares the deserialization shapes for a movie's extended record, from its core fields down to
 * releases, studios, awards, lists, companies and countries. MovieResponse wraps MovieData. Its
 * artworks fit BaseImageProvider.GetImages, its remoteIds give provider id pairs, and its
 * translations give localized names and overviews. Fields typed object accept any JSON shape and
 * are carried without interpretation.
 */
using MediaBrowser.Model.Entities;
using System.Collections.Generic;

namespace Tvdb
{
    public class Release
    {
        public string country { get; set; }
        public string date { get; set; }
        public object detail { get; set; }
    }
    public class Studio
    {
        public int id { get; set; }
        public string name { get; set; }
        public object parentStudio { get; set; }
    }
    public class Award
    {
        public int id { get; set; }
        public string year { get; set; }
        public object details { get; set; }
        public bool isWinner { get; set; }
        public string category { get; set; }
        public string name { get; set; }
        public object series { get; set; }
        public object movie { get; set; }
        public object episode { get; set; }
        public object character { get; set; }
    }

    /// <summary>
    /// Because this class is named List, a bare List with no type argument inside this namespace
    /// means this class, while List&lt;T&gt; still means the generic collection; the lists property
    /// of MovieData relies on that.
    /// </summary>
    public class List
    {
        public int id { get; set; }
        public string name { get; set; }
        public object overview { get; set; }
        public string url { get; set; }
        public bool isOfficial { get; set; }
        /// <summary>
        /// Holds plain strings rather than NameTranslation entries.
        /// </summary>
        public List<string> nameTranslations { get; set; }
        public object overviewTranslations { get; set; }
        public List<object> aliases { get; set; }
        public int score { get; set; }
        public string image { get; set; }
        public bool imageIsFallback { get; set; }
    }

    public class OverviewTranslation
    {
        public string overview { get; set; }
        public string language { get; set; }
        public bool isPrimary { get; set; }
    }

    /// <summary>
    /// Id and type name are objects, so any JSON shape is accepted.
    /// </summary>
    public class Relation
    {
        public object id { get; set; }
        public object typeName { get; set; }
    }

    public class ParentCompany
    {
        public object id { get; set; }
        public string name { get; set; }
        public Relation relation { get; set; }
    }

    public class Companies
    {
        public List<Studio> studio { get; set; }
        public List<object> network { get; set; }
        public List<Production> production { get; set; }
        public List<object> distributor { get; set; }
        public List<object> special_effects { get; set; }
    }

    public class ProductionCountry
    {
        public int id { get; set; }
        public string country { get; set; }
        public string name { get; set; }
    }

    public class FirstRelease
    {
        public string country { get; set; }
        public string date { get; set; }
        public object detail { get; set; }
    }

    /// <summary>
    /// Most collections start empty, so code iterating a movie that lacks those arrays sees no
    /// entries instead of null, unless the JSON sets them to null. Aliases, lists and
    /// production_countries have no initializer and may be null.
    /// </summary>
    public class MovieData
    {
        public int id { get; set; }
        public string name { get; set; }
        public List<string> nameTranslations { get; set; } = new List<string>();
        public List<string> overviewTranslations { get; set; } = new List<string>();
        public List<TvdbTrailer> trailers { get; set; } = new List<TvdbTrailer>();
        public string slug { get; set; }
        public string image { get; set; }
        public List<TvdbGenre> genres { get; set; } = new List<TvdbGenre>();
        public List<object> aliases { get; set; }
        public int score { get; set; }
        public int runtime { get; set; }
        public List<Release> releases { get; set; } = new List<Release>();
        public TvdbStatus status { get; set; }
        /// <summary>
        /// Matches the list type that BaseImageProvider.GetImages takes, and that method also
        /// accepts null.
        /// </summary>
        public List<Artwork> artworks { get; set; } = new List<Artwork>();
        /// <summary>
        /// lastUpdated, budget and boxOffice stay as the strings received; nothing here parses
        /// them.
        /// </summary>
        public string lastUpdated { get; set; }
        public string budget { get; set; }
        public string boxOffice { get; set; }
        public string originalCountry { get; set; }
        public string originalLanguage { get; set; }
        public object audioLanguages { get; set; }
        public object subtitleLanguages { get; set; }
        /// <summary>
        /// Each entry converts through RemoteId.GetProviderId into a provider key and id.
        /// </summary>
        public List<RemoteId> remoteIds { get; set; } = new List<RemoteId>();
        public object tagOptions { get; set; }
        public List<Character> characters { get; set; } = new List<Character>();
        public List<List> lists { get; set; }
        public List<Studio> studios { get; set; } = new List<Studio>();
        /// <summary>
        /// Has no initializer, so it is null when the JSON has no translations; the field needs a
        /// null check before its lookups are called.
        /// </summary>
        public Translations translations { get; set; }
        public List<Award> awards { get; set; } = new List<Award>();
        public Companies companies { get; set; }
        public List<ProductionCountry> production_countries { get; set; }
        public List<TvdbContentRating> contentRatings { get; set; } = new List<TvdbContentRating>();
        public List<object> inspirations { get; set; }
        public object spoken_languages { get; set; }
        public FirstRelease first_release { get; set; }
    }
}
