/*
 * Describes the TheTVDB external id for five item kinds (series, movie, season, episode and
 * person), with every class sharing one display name and one key. The classes differ only in which
 * item type Supports accepts and in how a stored id becomes a web link. Each link format holds a
 * {0} placeholder for the id and is appended to TvdbHelper.WebsiteBaseUrl.
 */
using MediaBrowser.Controller.Entities.Movies;
using MediaBrowser.Model.Entities;
using MediaBrowser.Controller.Entities.TV;
using MediaBrowser.Controller.Providers;

namespace Tvdb
{
    public class TvdbExternalId : IExternalId
    {
        public string Name => TvdbSeriesProvider.ProviderName;

        /// <summary>
        /// Every class here uses the same key, so one stored Tvdb id on an item is read by
        /// whichever class accepts that item.
        /// </summary>
        public string Key => MetadataProviders.Tvdb.ToString();
        public string UrlFormatString => TvdbHelper.WebsiteBaseUrl + "?tab=series&id={0}";

        public bool Supports(IHasProviderIds item)
        {
            return item is Series;
        }
    }

    public class TvdbMovieExternalId : IExternalId
    {
        public string Name => TvdbSeriesProvider.ProviderName;

        public string Key => MetadataProviders.Tvdb.ToString();
        public string UrlFormatString => TvdbHelper.WebsiteBaseUrl + "dereferrer/movie/{0}";

        public bool Supports(IHasProviderIds item)
        {
            return item is Movie;
        }
    }

    public class TvdbSeasonExternalId : IExternalId
    {
        public string Name => TvdbSeriesProvider.ProviderName;

        public string Key => MetadataProviders.Tvdb.ToString();

        /// <summary>
        /// Seasons get no link format, so a season's Tvdb id is kept without a web address.
        /// </summary>
        public string UrlFormatString => null;

        public bool Supports(IHasProviderIds item)
        {
            return item is Season;
        }
    }

    public class TvdbEpisodeExternalId : IExternalId
    {
        public string Name => TvdbSeriesProvider.ProviderName;

        public string Key => MetadataProviders.Tvdb.ToString();
        public string UrlFormatString => TvdbHelper.WebsiteBaseUrl + "?tab=episode&id={0}";

        public bool Supports(IHasProviderIds item)
        {
            return item is Episode;
        }
    }

    public class TvdbPersonExternalId : IExternalId
    {
        public string Name => TvdbSeriesProvider.ProviderName;
        public string Key => MetadataProviders.Tvdb.ToString();

        public string UrlFormatString => TvdbHelper.WebsiteBaseUrl + "people/{0}";

        public bool Supports(IHasProviderIds item)
        {
            return item is MediaBrowser.Controller.Entities.Person;
        }
    }
}
