/*
 * Supplies series search results, series metadata and full episode lists from the TVDB web API.
 * Both search and metadata requests first look for a TVDB id in the provider ids; without one, a
 * FindItem search supplies one from its first result. With an id, EnsureSeriesInfo loads series
 * data from the per-request directory cache, then from a series.json file under the cache path if
 * it is recent enough, and otherwise fetches it over HTTP and writes that file. AddSeriesInfo then
 * maps the data onto a new Series. Name searches that carry an episode air date are narrowed by
 * AiredWithin, and GetAllEpisodes merges untranslated and translated episode lists from
 * TvdbEpisodeProvider.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediaBrowser.Common.Configuration;
using MediaBrowser.Common.Net;
using MediaBrowser.Controller.Configuration;
using MediaBrowser.Controller.Entities.TV;
using MediaBrowser.Controller.Library;
using MediaBrowser.Controller.Providers;
using MediaBrowser.Model.Entities;
using MediaBrowser.Model.IO;
using MediaBrowser.Model.Logging;
using MediaBrowser.Model.Net;
using MediaBrowser.Model.Providers;
using MediaBrowser.Model.Serialization;
using MediaBrowser.Model.Globalization;
using MediaBrowser.Model.Extensions;
using System.Net;

namespace Tvdb
{
    public class TvdbSeriesProvider : TvdbBaseProvider<Series, SeriesInfo>, ISeriesMetadataProvider
    {
        private readonly IZipClient _zipClient;
        private readonly IHttpClient _httpClient;
        private readonly IFileSystem _fileSystem;
        private readonly IServerConfigurationManager _config;
        private readonly ILogger _logger;
        private readonly ILibraryManager _libraryManager;
        private readonly ILocalizationManager _localizationManager;

        /// <summary>
        /// Set by the constructor to the most recently built instance, giving static code access to
        /// this provider.
        /// </summary>
        internal static TvdbSeriesProvider Current { get; private set; }

        public TvdbSeriesProvider(IZipClient zipClient, IJsonSerializer jsonSerializer, IHttpClient httpClient, IFileSystem fileSystem, IServerConfigurationManager config, ILogger logger, ILibraryManager libraryManager, ILocalizationManager localizationManager)
            : base(jsonSerializer)
        {
            _zipClient = zipClient;
            _httpClient = httpClient;
            _fileSystem = fileSystem;
            _config = config;
            _logger = logger;
            _libraryManager = libraryManager;
            _localizationManager = localizationManager;
            Current = this;
        }

        public async Task<IEnumerable<RemoteSearchResult>> GetSearchResults(SeriesInfo searchInfo, CancellationToken cancellationToken)
        {
            // Passed to both the direct metadata fetch and FindItem; EnsureSeriesInfo stores
            // loaded series data in it keyed by file path.
            DirectoryService directoryService = new DirectoryService(_fileSystem);

            // With a TVDB id a direct fetch is tried first; if it yields no item, control falls
            // through to the name search below.
            if (IsValidSeries(searchInfo.ProviderIds))
            {
                var metadataResult = await GetMetadata(new RemoteMetadataFetchOptions<SeriesInfo>
                {
                    SearchInfo = searchInfo,
                    DirectoryService = directoryService

                }, cancellationToken).ConfigureAwait(false);

                if (metadataResult.HasMetadata)
                {
                    // The fetched series is returned as the only search result, tagged with this
                    // provider's name.
                    return new List<RemoteSearchResult> { metadataResult.ToRemoteSearchResult(Name) };
                }
            }

            return await FindItem(searchInfo, "series", directoryService, cancellationToken).ConfigureAwait(false);
        }

        public async Task<MetadataResult<Series>> GetMetadata(RemoteMetadataFetchOptions<SeriesInfo> options, CancellationToken cancellationToken)
        {
            var searchInfo = options.SearchInfo;

            var result = new MetadataResult<Series>();

            // Assumed true and cleared below when the TVDB id has to come from a search.
            result.QueriedById = true;

            // Working set of ids: a TVDB id found by search is added here so the second
            // IsValidSeries check can succeed.
            var providerIds = new ProviderIdDictionary(searchInfo.ProviderIds);

            if (!IsValidSeries(providerIds))
            {
                result.QueriedById = false;

                var results = await FindItem(searchInfo, "series", options.DirectoryService, cancellationToken)
                    .ConfigureAwait(false);

                // Only the first search result is used; if it has no TVDB id, providerIds stays
                // invalid and the result is returned without an item.
                var item = results.FirstOrDefault();

                if (item != null)
                {
                    var id = item.GetProviderId(MetadataProviders.Tvdb);
                    if (!string.IsNullOrEmpty(id))
                    {
                        providerIds[MetadataProviders.Tvdb.ToString()] = id;
                    }
                }
            }

            cancellationToken.ThrowIfCancellationRequested();

            if (IsValidSeries(providerIds))
            {
                // Saved because FetchSeriesData returns a new result object, replacing the one
                // that carried the flag; series data is always fetched with the season type of the
                // default display order.
                var queriedById = result.QueriedById;
                result = await FetchSeriesData(
                        providerIds[MetadataProviders.Tvdb.ToString()], 
                        TvdbEpisodeProvider.GetSeasonType(SeriesDisplayOrder.Default), 
                        searchInfo.MetadataLanguage, 
                        searchInfo.MetadataCountryCode, 
                        options.DirectoryService, 
                        cancellationToken)
                    .ConfigureAwait(false);

                result.QueriedById = queriedById;
                // True only when FetchSeriesData built an item, which happens when series data was
                // found.
                result.HasMetadata = result.Item != null;
            }

            return result;
        }

        protected override async Task<List<RemoteSearchResult>> FilterSearchResults(
            List<RemoteSearchResult> results,
            SeriesInfo searchInfo,
            string language,
            bool foundByName,
            IDirectoryService directoryService,
            CancellationToken cancellationToken)
        {
            // Filtering applies only when results came from a name search and the query carries an
            // episode air date; candidates are checked one at a time, each possibly loading
            // metadata.
            if (searchInfo.EpisodeAirDate.HasValue && foundByName)
            {
                var resultsCopy = new List<RemoteSearchResult>();
                foreach (var result in results)
                {
                    if (await AiredWithin(result, searchInfo.EpisodeAirDate.Value, language, directoryService,
                            cancellationToken).ConfigureAwait(false))
                        resultsCopy.Add(result);
                }

                // Candidates that fail AiredWithin are dropped; the rest keep their order.
                results = resultsCopy;
            }

            return results;
        }

        /// <summary>
        /// Per-series cache folder: CachePath/tvdb/tvdbId.
        /// </summary>
        internal static string GetSeriesDataPath(IApplicationPaths appPaths, string tvdbId)
        {
            return Path.Combine(GetSeriesDataPath(appPaths), tvdbId);
        }

        /// <summary>
        /// The file is CachePath/tvdb/tvdbId/series.json.
        /// </summary>
        internal string GetDataFilePath(string tvdbId, string preferredLanguage)
        {
            if (string.IsNullOrEmpty(tvdbId))
            {
                throw new ArgumentNullException("tvdbId");
            }

            var path = GetSeriesDataPath(_config.ApplicationPaths, tvdbId);
            var filename = "series.json";

            return Path.Combine(path, filename);
        }

        internal async Task<SeriesData> EnsureSeriesInfo(string tvdbId, string language, IDirectoryService directoryService, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(tvdbId))
            {
                throw new ArgumentNullException("tvdbId");
            }

            var dataFilePath = GetDataFilePath(tvdbId, language);
            // The file path doubles as the key in the per-request directory cache.
            var cacheKey = dataFilePath;

            SeriesData seriesInfo;
            if (!directoryService.TryGetFromCache(cacheKey, out seriesInfo))
            {
                var fileInfo = _fileSystem.GetFileSystemInfo(dataFilePath);
                // A file on disk is reused only while its age is within
                // EntryPoint.MetadataRefreshCacheTime; older files are refetched and overwritten.
                if (fileInfo.Exists && DateTimeOffset.UtcNow - _fileSystem.GetLastWriteTimeUtc(fileInfo) <= EntryPoint.MetadataRefreshCacheTime)
                {
                    seriesInfo = await JsonSerializer.DeserializeFromFileAsync<SeriesData>(dataFilePath).ConfigureAwait(false);
                }

                // Reached when the file is missing, too old, or deserialized to null.
                if (seriesInfo == null)
                {
                    seriesInfo = await FetchMainResult(tvdbId, language, cancellationToken).ConfigureAwait(false);
                    // A null fetch, meaning the series was not found, is not written to disk but
                    // is still passed to AddOrUpdateCache below.
                    if (seriesInfo != null)
                    {
                        // The series folder may not exist yet, so it is created before writing.
                        _fileSystem.CreateDirectory(_fileSystem.GetDirectoryName(dataFilePath));
                        JsonSerializer.SerializeToFile(seriesInfo, dataFilePath);
                    }
                }
                directoryService.AddOrUpdateCache(cacheKey, seriesInfo);
            }

            return seriesInfo;
        }

        internal async Task<SeriesData> FetchMainResult(string id, string language, CancellationToken cancellationToken)
        {
            // Requests the extended record with translation metadata, which AddSeriesInfo reads
            // for the localized name and overview.
            var url = EntryPoint.BaseUrl + string.Format("/series/{0}/extended?meta=translations", id);

            cancellationToken.ThrowIfCancellationRequested();

            SeriesData series;
            try
            {
                using (var response = await EntryPoint.Instance.GetResponse(new HttpRequestOptions
                {
                    Url = url,
                    CancellationToken = cancellationToken,
                }, "GET").ConfigureAwait(false))
                {
                    using (var json = response.Content)
                    {
                        var obj = await JsonSerializer.DeserializeFromStreamAsync<SeriesResponse>(json).ConfigureAwait(false);
                        obj.ThrowIfNotSuccessful();

                        series = obj.data;
                    }
                }
            }
            catch (HttpException ex)
            {
                // Only an HTTP 404 becomes a null result; every other HttpException, including one
                // with no status code, is rethrown.
                if (ex.StatusCode.HasValue)
                {
                    if (ex.StatusCode.Value == HttpStatusCode.NotFound)
                    {
                        return null;
                    }
                }
                throw;
            }
            // Checked again so a cancellation requested during the download ends in an exception
            // rather than a returned series.
            cancellationToken.ThrowIfCancellationRequested();
            return series;
        }

        private async Task<MetadataResult<Series>> FetchSeriesData(string tvdbId, string seasonType, string language, string country, IDirectoryService directoryService, CancellationToken cancellationToken)
        {
            var result = new MetadataResult<Series>();

            var response = await EnsureSeriesInfo(tvdbId, language, directoryService, cancellationToken).ConfigureAwait(false);

            // A missing series yields a result with no Item, which GetMetadata turns into
            // HasMetadata false.
            if (response == null)
            {
                return result;
            }

            result.Item = new Series();

            AddSeriesInfo(result, response, language, country);

            return result;
        }

        private void AddSeriesInfo(MetadataResult<Series> metadataResult, SeriesData data, string language, string country)
        {
            var series = metadataResult.Item;

            DateTimeOffset firstAired;

            // A missing or unparsable firstAired leaves both premiere date and year unset;
            // "2010-05-03" gives year 2010.
            if (DateTimeOffset.TryParse(data.firstAired, out firstAired))
            {
                series.PremiereDate = firstAired;
                series.ProductionYear = firstAired.Year;
            }

            if (data.averageRuntime > 0)
            {
                // averageRuntime is in minutes: 45 becomes 2,700 seconds, or 27,000,000,000 ticks.
                series.RunTimeTicks = TimeSpan.FromMinutes(data.averageRuntime).Ticks;
            }

            // Status names match case-insensitively; any other status, or none, leaves Status
            // unset, and EndDate is set only for ended series.
            if (string.Equals(data.status?.name, "Continuing", StringComparison.OrdinalIgnoreCase))
            {
                series.Status = SeriesStatus.Continuing;
            }
            else if (string.Equals(data.status?.name, "Ended", StringComparison.OrdinalIgnoreCase))
            {
                series.Status = SeriesStatus.Ended;

                DateTimeOffset lastAired;

                if (DateTimeOffset.TryParse(data.lastAired, out lastAired))
                {
                    series.EndDate = lastAired;
                }
            }

            // Remote ids are applied after this, so one with the same key overwrites it.
            series.SetProviderId(MetadataProviders.Tvdb, data.id.ToString(CultureInfo.InvariantCulture));

            if (data.remoteIds != null)
            {
                foreach (var id in data.remoteIds)
                {
                    var pair = id.GetProviderId();
                    series.ProviderIds[pair.Key] = pair.Value;
                }
            }

            // Translations are looked up by the TVDB language code derived from the metadata
            // language.
            var localLang = EntryPoint.Instance.ConvertToTvdbLanguage(language);
            var translation = data.translations?.GetOverviewTranslation(localLang);

            if (translation != null)
            {
                series.Overview = translation.overview;
            }

            // The name falls back to the untranslated name; the overview has no fallback and stays
            // unset without a translation.
            var nameTranslation = data.translations?.GetNameTranslation(localLang);

            if (nameTranslation != null)
            {
                series.Name = nameTranslation.name;
            }
            else
            {
                series.Name = data.name;
            }
            series.SetGenres(data.genres.Select(i => i.name));
            series.SetStudios(data.companies.Select(i => i.name));

            if (data.contentRatings != null)
            {
                // Picks a rating for the requested country through TvdbEpisodeProvider's shared
                // instance; with no match, OfficialRating is left unset.
                var rating = TvdbEpisodeProvider.Current.GetContentRating(data.contentRatings, country);

                if (rating != null)
                {
                    series.OfficialRating = rating.name;
                }
            }

            // Clearing first means the result holds only the cast built from this series'
            // characters.
            metadataResult.ResetPeople();

            if (data.characters != null)
            {
                foreach (var p in GetPersonInfos(data.characters))
                {
                    metadataResult.AddPerson(p);
                }
            }
        }

        /// <summary>
        /// A non-blank TVDB id is the only test; an id of whitespace counts as missing.
        /// </summary>
        internal static bool IsValidSeries(Dictionary<string, string> seriesProviderIds)
        {
            string tvdbId;
            if (seriesProviderIds.TryGetValue(MetadataProviders.Tvdb.ToString(), out tvdbId)
                && !string.IsNullOrWhiteSpace(tvdbId))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true when the episode's air year lies between the series' premiere and end
        /// years, inclusive, checked first against the search result and then against freshly
        /// loaded metadata. Example: air year 2015 with premiere 2010 and end 2014 fails since 2015
        /// &gt; 2014; with no end date any year from 2010 on passes. A candidate without a premiere
        /// date, or whose metadata can't be loaded, is rejected.
        /// </summary>
        private async Task<bool> AiredWithin(RemoteSearchResult remoteSearchResult, DateTimeOffset episodeAirDate, string language, IDirectoryService directoryService,
            CancellationToken cancellationToken)
        {
            _logger.Debug("Checking AiredWithin for {0}. episodeAirDate: {1}", remoteSearchResult.Name, episodeAirDate.UtcDateTime.ToShortDateString());
            if (remoteSearchResult.PremiereDate.HasValue)
            {
                // Pre-check on the search result's own date before any metadata load.
                if (episodeAirDate.Year < remoteSearchResult.PremiereDate.Value.Year)
                    return false;
            }
            else
                return false;

            var seriesInfo = new SeriesInfo
            {
                ProviderIds = remoteSearchResult.ProviderIds,
                MetadataLanguage = language,
                Name = remoteSearchResult.Name,
                Year = remoteSearchResult.ProductionYear,
                PremiereDate = remoteSearchResult.PremiereDate
            };

            // Given the candidate's provider ids, GetMetadata loads the series directly when a
            // TVDB id is present and otherwise runs its own search.
            var metadataResult = await GetMetadata(new RemoteMetadataFetchOptions<SeriesInfo>
            {
                SearchInfo = seriesInfo,
                DirectoryService = directoryService

            }, cancellationToken).ConfigureAwait(false);

            if (metadataResult.HasMetadata)
            {
                _logger.Debug("AiredWithin for {0} Item.PremiereDate: {1}, Item.EndDate: {2}", seriesInfo.Name, metadataResult.Item.PremiereDate?.UtcDateTime.ToShortDateString(), metadataResult.Item.EndDate?.UtcDateTime.ToShortDateString());
                if (metadataResult.Item.PremiereDate.HasValue)
                {
                    if (episodeAirDate.Year < metadataResult.Item.PremiereDate.Value.Year)
                        return false;
                }
                else
                    return false;

                // Only years are compared, so an episode aired in the same year as the end date
                // passes.
                if (metadataResult.Item.EndDate.HasValue)
                {
                    if (episodeAirDate.Year > metadataResult.Item.EndDate.Value.Year)
                        return false;
                }
            }
            else
                return false;

            return true;
        }
        public static string ProviderName
        {
            get
            {
                return Plugin.StaticName;
            }
        }

        public int Order
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Tries the TVDB, then IMDb, then Zap2It id and uses the first non-empty one as the folder
        /// name under the tvdb cache folder; returns null when none is present.
        /// </summary>
        internal static string GetSeriesDataPath(IApplicationPaths appPaths, Dictionary<string, string> seriesProviderIds)
        {
            string id;

            if (seriesProviderIds.TryGetValue(MetadataProviders.Tvdb.ToString(), out id) && !string.IsNullOrEmpty(id))
            {
                return Path.Combine(GetSeriesDataPath(appPaths), id);
            }

            if (seriesProviderIds.TryGetValue(MetadataProviders.Imdb.ToString(), out id) && !string.IsNullOrEmpty(id))
            {
                return Path.Combine(GetSeriesDataPath(appPaths), id);
            }

            if (seriesProviderIds.TryGetValue(MetadataProviders.Zap2It.ToString(), out id) && !string.IsNullOrEmpty(id))
            {
                return Path.Combine(GetSeriesDataPath(appPaths), id);
            }

            return null;
        }

        /// <summary>
        /// Root of all cached TVDB data: CachePath/tvdb.
        /// </summary>
        internal static string GetSeriesDataPath(IApplicationPaths appPaths)
        {
            return Path.Combine(appPaths.CachePath, "tvdb");
        }

        /// <summary>
        /// Image URLs go through the injected HttpClient directly, not through
        /// EntryPoint.Instance.GetResponse as the API calls do, with BufferContent set to false.
        /// </summary>
        public Task<HttpResponseInfo> GetImageResponse(string url, CancellationToken cancellationToken)
        {
            return _httpClient.GetResponse(new HttpRequestOptions
            {
                CancellationToken = cancellationToken,
                Url = url,
                BufferContent = false
            });
        }

        /// <summary>
        /// Returns an empty array without a TVDB id or when no untranslated episodes exist.
        /// Otherwise the untranslated list decides which episodes appear and their numbering, and
        /// the translated list only supplies name and overview text.
        /// </summary>
        public async Task<RemoteSearchResult[]> GetAllEpisodes(SeriesInfo seriesInfo, CancellationToken cancellationToken)
        {
            var tvdbId = seriesInfo.GetProviderId(MetadataProviders.Tvdb);

            if (string.IsNullOrEmpty(tvdbId))
            {
                return Array.Empty<RemoteSearchResult>();
            }

            var seasonType = TvdbEpisodeProvider.GetSeasonType(seriesInfo.DisplayOrder);
            var language = seriesInfo.MetadataLanguage;
            var tvdbLanguage = EntryPoint.Instance.ConvertToTvdbLanguage(language);

            var directoryService = new DirectoryService(_fileSystem);
            // Three days, a fixed value passed to both EnsureEpisodesInfo calls instead of
            // EntryPoint.MetadataRefreshCacheTime.
            var cacheTime = TimeSpan.FromDays(3);

            // first load the untranslated episode data
            var nonTranslatedEpisodeData = await TvdbEpisodeProvider.Current.EnsureEpisodesInfo(tvdbId, seasonType, cacheTime, directoryService, cancellationToken).ConfigureAwait(false);
            
            // A null response, a null list or an empty list all count as zero episodes.
            if ((nonTranslatedEpisodeData?.episodes?.Count ?? 0) == 0)
            {
                return Array.Empty<RemoteSearchResult>();
            }
            
            // Fetched only once episodes are known to exist; ToRemoteSearchResult keeps the
            // untranslated text for any episode FindEpisode does not return.
            var translatedEpisodeData = await TvdbEpisodeProvider.Current.EnsureEpisodesInfo(tvdbId, seasonType, tvdbLanguage, cacheTime, directoryService, cancellationToken).ConfigureAwait(false);

            return nonTranslatedEpisodeData.episodes.Select(i => ToRemoteSearchResult(i, translatedEpisodeData))
                .ToArray();
        }

        /// <summary>
        /// Builds a result from the untranslated episode, then swaps in translated name and
        /// overview only where they are non-empty; an untranslated name "Pilot" with an empty
        /// translated name stays "Pilot".
        /// </summary>
        protected RemoteSearchResult ToRemoteSearchResult(TvdbEpisode episode, EpisodesData translatedEpisodesData)
        {
            var searchResult = new RemoteSearchResult
            {
                Name = episode.name,
                SearchProviderName = Name,
                Overview = episode.overview,
                IndexNumber = episode.number,
                ParentIndexNumber = episode.seasonNumber

            };

            var id = episode.id.ToString(CultureInfo.InvariantCulture);
            // Translated and untranslated episodes are matched by episode id, formatted with the
            // invariant culture.
            var translatedEpisode = TvdbEpisodeProvider.FindEpisode(translatedEpisodesData, id);
            if (translatedEpisode != null)
            {
                if (!string.IsNullOrEmpty(translatedEpisode.name))
                {
                    searchResult.Name = translatedEpisode.name;
                }
                if (!string.IsNullOrEmpty(translatedEpisode.overview))
                {
                    searchResult.Overview = translatedEpisode.overview;
                }
            }
            DateTimeOffset firstAired;

            // The air date sets both premiere date and year; an unparsable or missing date leaves
            // them unset.
            if (DateTimeOffset.TryParse(episode.aired, out firstAired))
            {
                searchResult.PremiereDate = firstAired;
                searchResult.ProductionYear = firstAired.Year;
            }

            if (episode.remoteIds != null)
            {
                // Each remote id becomes a provider id, and a later id with the same key
                // overwrites an earlier one.
                foreach (var remoteId in episode.remoteIds)
                {
                    var pair = remoteId.GetProviderId();
                    searchResult.ProviderIds[pair.Key] = pair.Value;
                }
            }

            return searchResult;
        }
    }
}
