/*
 * The episode provider: loads a series' episodes in one season order, page after page, caches
 * them, finds one episode by its id, numbers or air date, and builds the episode's metadata from
 * its extended record. Its season types and content ratings also serve the other providers.
 */
using MediaBrowser.Common.Net;
using MediaBrowser.Controller.Configuration;
using MediaBrowser.Controller.Entities.TV;
using MediaBrowser.Controller.Providers;
using MediaBrowser.Model.Entities;
using MediaBrowser.Model.IO;
using MediaBrowser.Model.Net;
using MediaBrowser.Model.Providers;
using MediaBrowser.Model.Serialization;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Tvdb
{
    /// <summary>
    /// Derives from TvdbBaseProvider, handing it the JSON serializer. The serializer is read back
    /// through JsonSerializer in Fetch and the file cache, and Name comes from the base for search
    /// results.
    /// </summary>
    public class TvdbEpisodeProvider : TvdbBaseProvider<Episode, EpisodeInfo>, IRemoteMetadataProviderWithOptions<Episode, EpisodeInfo>
    {
        /// <summary>
        /// Static handle to the most recently constructed provider. It stays null until the first
        /// constructor runs, and a second instance replaces the first.
        /// </summary>
        internal static TvdbEpisodeProvider Current { get; private set; }

        private readonly IHttpClient _httpClient;
        private readonly IFileSystem _fileSystem;
        private readonly IServerConfigurationManager _config;

        public TvdbEpisodeProvider(IHttpClient httpClient, IJsonSerializer jsonSerializer, IFileSystem fileSystem, IServerConfigurationManager config)
            : base(jsonSerializer)
        {
            _httpClient = httpClient;
            _fileSystem = fileSystem;
            _config = config;

            // Assigned last, so the instance is fully set up before it becomes reachable through
            // Current.
            Current = this;
        }

        /// <summary>
        /// Maps the display order to the season-type segment used both in the cache file name and
        /// in the episodes URL. Default, and any value not listed, gives "official".
        /// </summary>
        public static string GetSeasonType(SeriesDisplayOrder displayOrder)
        {
            switch (displayOrder)
            {
                case SeriesDisplayOrder.Dvd:
                    return "dvd";
                case SeriesDisplayOrder.Absolute:
                    return "absolute";
                default:
                    return "official";
            }
        }

        /// <summary>
        /// Runs a full metadata fetch with a fresh DirectoryService, so nothing is shared in memory
        /// with other calls, though the episode file cache still applies. It returns at most one
        /// result, and an empty list when nothing matched.
        /// </summary>
        public async Task<IEnumerable<RemoteSearchResult>> GetSearchResults(EpisodeInfo searchInfo, CancellationToken cancellationToken)
        {
            var result = await GetMetadata(new RemoteMetadataFetchOptions<EpisodeInfo>
            {
                SearchInfo = searchInfo,
                DirectoryService = new DirectoryService(_fileSystem)

            }, cancellationToken).ConfigureAwait(false);

            if (result.HasMetadata)
            {
                return new List<RemoteSearchResult> { result.ToRemoteSearchResult(Name) };
            }

            return new List<RemoteSearchResult>();
        }

        public async Task<MetadataResult<Episode>> GetMetadata(RemoteMetadataFetchOptions<EpisodeInfo> options, CancellationToken cancellationToken)
        {
            var info = options.SearchInfo;
            // QueriedById is true even on the empty result returned when no episode is found.
            var result = new MetadataResult<Episode>
            {
                QueriedById = true
            };

            // Asks for the extended record, so data carries translations and characters. The
            // searched episode list in Item2 is not needed here.
            var data = (await GetEpisodeData(info, true, options.DirectoryService, cancellationToken).ConfigureAwait(false)).Item1;

            if (data == null)
            {
                return result;
            }

            // These numbers follow the series' display order, because GetEpisodeData copies the
            // listed season and episode numbers over the extended record's official ones.
            var episode = new Episode
            {
                IndexNumber = data.number,
                ParentIndexNumber = data.seasonNumber
            };

            var language = EntryPoint.Instance.ConvertToTvdbLanguage(info.MetadataLanguage);
            // A missing translation in the converted language falls back to the record's own name,
            // and the same holds for the overview below.
            episode.Name = data.translations?.GetNameTranslation(language)?.name ?? data.name;
            episode.Overview = data.translations?.GetOverviewTranslation(language)?.overview ?? data.overview;

            // A null or unparsable aired string makes TryParse return false, so neither the
            // premiere date nor the year is set.
            if (DateTimeOffset.TryParse(data.aired, out var aired))
            {
                episode.PremiereDate = aired;
                episode.ProductionYear = aired.Year;
            }

            // The lifted comparison is false for null, so both a null and a zero runtime leave
            // RunTimeTicks unset. For example, 45 minutes gives 45 × 60 × 10,000,000 =
            // 27,000,000,000 ticks.
            if (data.runtime > 0)
            {
                episode.RunTimeTicks = TimeSpan.FromMinutes(data.runtime.Value).Ticks;
            }

            // The id is formatted with invariant culture so it matches the string comparison that
            // FindEpisode makes.
            episode.SetProviderId(MetadataProviders.Tvdb, data.id.ToString(CultureInfo.InvariantCulture));

            if (data.remoteIds != null)
            {
                foreach (var remoteId in data.remoteIds)
                {
                    var pair = remoteId.GetProviderId();
                    // The indexer overwrites rather than throws, so when two remote ids map to the
                    // same key, the later one wins.
                    episode.ProviderIds[pair.Key] = pair.Value;
                }
            }

            result.Item = episode;
            result.HasMetadata = true;
            // People are cleared before the episode's characters are added.
            result.ResetPeople();

            if (data.characters != null)
            {
                foreach (var person in GetPersonInfos(data.characters, data.id))
                {
                    result.AddPerson(person);
                }
            }

            return result;
        }

        /// <summary>
        /// Item1 is the episode, or null when the series has no Tvdb id or no episode matches;
        /// Item2 holds the series' episodes that were searched.
        /// </summary>
        public async Task<Tuple<TvdbEpisode, EpisodesData>> GetEpisodeData(EpisodeInfo searchInfo, bool fetchExtendedInfo, IDirectoryService directoryService, CancellationToken cancellationToken)
        {
            // The series needs a non-empty Tvdb id. Without one, both tuple items are null and
            // nothing is requested.
            if (!searchInfo.SeriesProviderIds.TryGetValue(MetadataProviders.Tvdb.ToString(), out var seriesId) || string.IsNullOrEmpty(seriesId))
            {
                return new Tuple<TvdbEpisode, EpisodesData>(null, null);
            }

            var seasonType = GetSeasonType(searchInfo.SeriesDisplayOrder);
            var episodes = await EnsureEpisodesInfo(seriesId, seasonType, EntryPoint.MetadataRefreshCacheTime, directoryService, cancellationToken).ConfigureAwait(false);

            // Matching goes in this order, and each step runs only if the previous found nothing:
            // the episode's own Tvdb id, then season and episode numbers in the requested order,
            // then the air date. Each step takes the first match in list order.
            var episode = FindEpisode(episodes, searchInfo.GetProviderId(MetadataProviders.Tvdb));

            if (episode == null && searchInfo.IndexNumber.HasValue && searchInfo.ParentIndexNumber.HasValue)
            {
                // The list is null when the series is unknown (a 404 while fetching), so the
                // null-conditional keeps the lookup from throwing.
                episode = episodes?.episodes.FirstOrDefault(i => i.seasonNumber == searchInfo.ParentIndexNumber.Value && i.number == searchInfo.IndexNumber.Value);
            }

            if (episode == null && searchInfo.PremiereDate.HasValue)
            {
                // Only calendar dates are compared. For example, an aired value of "2020-05-01"
                // matches a premiere date of 2020-05-01T21:00+02:00, because each Date drops the
                // time of day.
                episode = episodes?.episodes.FirstOrDefault(i => DateTimeOffset.TryParse(i.aired, out var aired) && aired.Date == searchInfo.PremiereDate.Value.Date);
            }

            if (episode != null && fetchExtendedInfo)
            {
                // the extended record holds the official numbers; keep those of the requested order
                var listed = episode;
                // A failed extended request throws out of this method rather than returning the
                // listed record.
                episode = await FetchExtendedEpisode(episode.id, cancellationToken).ConfigureAwait(false);
                episode.seasonNumber = listed.seasonNumber;
                episode.number = listed.number;
            }

            // The episode list is returned even when no episode matched, so callers can still work
            // with the series' episodes.
            return new Tuple<TvdbEpisode, EpisodesData>(episode, episodes);
        }

        public static TvdbEpisode FindEpisode(EpisodesData data, string id)
        {
            // Compares the record id, formatted with invariant culture, to the given string
            // ordinally. A null id or null data gives null.
            return data?.episodes.FirstOrDefault(i => string.Equals(i.id.ToString(CultureInfo.InvariantCulture), id, StringComparison.Ordinal));
        }

        /// <summary>
        /// Matches the server's two-letter country (US, DE) to the database's three-letter one (usa,
        /// deu); with no country, usa.
        /// </summary>
        public TvdbContentRating GetContentRating(List<TvdbContentRating> ratings, string country)
        {
            // For example, "DE" becomes "DEU", which then matches "deu" without regard to case. A
            // code that RegionInfo does not recognise makes it throw ArgumentException.
            var tvdbCountry = string.IsNullOrEmpty(country) ? "usa" : new RegionInfo(country).ThreeLetterISORegionName;

            return ratings.FirstOrDefault(i => string.Equals(i.country, tvdbCountry, StringComparison.OrdinalIgnoreCase));
        }

        public Task<EpisodesData> EnsureEpisodesInfo(string seriesId, string seasonType, TimeSpan cacheTime, IDirectoryService directoryService, CancellationToken cancellationToken)
        {
            // Without a language, the listing uses the database's own names and overviews.
            return EnsureEpisodesInfo(seriesId, seasonType, null, cacheTime, directoryService, cancellationToken);
        }

        /// <summary>
        /// With a database language, names and overviews come in that language. Cached in the
        /// directory service by file path and as a file in the series' cache folder, which is
        /// reused while younger than cacheTime; null when the series is unknown.
        /// </summary>
        public async Task<EpisodesData> EnsureEpisodesInfo(string seriesId, string seasonType, string language, TimeSpan cacheTime, IDirectoryService directoryService, CancellationToken cancellationToken)
        {
            // For example, season type "dvd" with language "deu" gives the order "dvd/deu", which
            // is used as a URL segment and becomes the file name episodes-dvd-deu.json.
            var order = string.IsNullOrEmpty(language) ? seasonType : seasonType + "/" + language;
            var dataFilePath = Path.Combine(TvdbSeriesProvider.GetSeriesDataPath(_config.ApplicationPaths, seriesId), "episodes-" + order.Replace('/', '-') + ".json");

            // The in-memory cache is checked first, keyed by file path, so each series, order and
            // language combination is held separately.
            if (!directoryService.TryGetFromCache(dataFilePath, out EpisodesData episodes))
            {
                var fileInfo = _fileSystem.GetFileSystemInfo(dataFilePath);

                // The file is used only if it exists and was written no longer ago than cacheTime.
                // A missing or stale file leaves episodes null and leads to a network fetch.
                if (fileInfo.Exists && DateTimeOffset.UtcNow - _fileSystem.GetLastWriteTimeUtc(fileInfo) <= cacheTime)
                {
                    episodes = await JsonSerializer.DeserializeFromFileAsync<EpisodesData>(dataFilePath).ConfigureAwait(false);
                }

                // This also covers a cache file that deserialized to null.
                if (episodes == null)
                {
                    episodes = await FetchEpisodes(EntryPoint.BaseUrl + "/series/" + seriesId + "/episodes/" + order, cancellationToken).ConfigureAwait(false);
                    // A null result from a 404 is not written to disk, so the next run asks the
                    // server again.
                    if (episodes != null)
                    {
                        // The series' folder may not exist yet, so it is created before the file
                        // is written.
                        _fileSystem.CreateDirectory(_fileSystem.GetDirectoryName(dataFilePath));
                        JsonSerializer.SerializeToFile(episodes, dataFilePath);
                    }
                }

                // Stores whatever was obtained under the path, including null.
                directoryService.AddOrUpdateCache(dataFilePath, episodes);
            }

            return episodes;
        }

        private async Task<EpisodesData> FetchEpisodes(string url, CancellationToken cancellationToken)
        {
            var episodes = new EpisodesData();

            try
            {
                // Pages count from 0. The loop has no bound of its own and ends only by returning
                // or throwing.
                for (var page = 0; ; page++)
                {
                    var obj = await Fetch<EpisodesResponse>(url + "?page=" + page.ToString(CultureInfo.InvariantCulture), cancellationToken).ConfigureAwait(false);

                    episodes.episodes.AddRange(obj.data.episodes);

                    // Stops on an empty page or once the collected count reaches total_items. For
                    // example, with 250 items in pages of 100, the counts after each page are 100,
                    // 200 and 250, so three requests are made.
                    if (obj.data.episodes.Count == 0 || episodes.episodes.Count >= obj.links.total_items)
                    {
                        return episodes;
                    }
                }
            }
            catch (HttpException ex)
            {
                // A 404 on any page means the series is unknown: pages already collected are
                // dropped and null is returned. Any other HTTP error propagates.
                if (ex.StatusCode.HasValue && ex.StatusCode.Value == HttpStatusCode.NotFound)
                {
                    return null;
                }
                throw;
            }
        }

        private async Task<TvdbEpisode> FetchExtendedEpisode(int id, CancellationToken cancellationToken)
        {
            // meta=translations asks for the episode's translations together with its extended
            // record.
            var url = EntryPoint.BaseUrl + "/episodes/" + id.ToString(CultureInfo.InvariantCulture) + "/extended?meta=translations";

            return (await Fetch<ExtendedEpisodeInfoResponse>(url, cancellationToken).ConfigureAwait(false)).data;
        }

        private async Task<T> Fetch<T>(string url, CancellationToken cancellationToken)
            where T : BaseTvdbResponse
        {
            // The request goes through EntryPoint rather than the plain HTTP client. Both the
            // response and its content stream are disposed after deserialization.
            using (var response = await EntryPoint.Instance.GetResponse(new HttpRequestOptions
            {
                Url = url,
                CancellationToken = cancellationToken
            }, "GET").ConfigureAwait(false))
            using (var json = response.Content)
            {
                var obj = await JsonSerializer.DeserializeFromStreamAsync<T>(json).ConfigureAwait(false);
                // The response status is checked before the body's data is handed to any caller.
                obj.ThrowIfNotSuccessful();
                return obj;
            }
        }

        public Task<HttpResponseInfo> GetImageResponse(string url, CancellationToken cancellationToken)
        {
            // Image downloads use the plain HTTP client. BufferContent is false so the body
            // streams, and the caller must dispose the response.
            return _httpClient.GetResponse(new HttpRequestOptions
            {
                CancellationToken = cancellationToken,
                Url = url,
                BufferContent = false
            });
        }
    }
}
