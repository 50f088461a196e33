/*
 * Fetches movie metadata from the TheTVDB API and maps it onto a Movie. GetMetadata resolves a
 * Tvdb id, searching by name when the item has none. FetchMovieData then gets the raw record
 * through EnsureMovieInfo, and AddMovieInfo copies dates, ids, translated text, trailers, genres,
 * studios, rating and cast. EnsureMovieInfo layers three sources: the per-refresh
 * directory-service cache, a JSON file under the cache path that is reused while younger than
 * EntryPoint.MetadataRefreshCacheTime, and a network fetch that rewrites that file. The last
 * constructed instance is exposed as Current so the image provider can share the same lookup.
 */
using MediaBrowser.Common.Configuration;
using MediaBrowser.Controller.Configuration;
using MediaBrowser.Controller.Entities;
using MediaBrowser.Controller.Entities.Movies;
using MediaBrowser.Controller.Providers;
using MediaBrowser.Model.Entities;
using MediaBrowser.Model.IO;
using MediaBrowser.Model.Providers;
using MediaBrowser.Model.Serialization;
using MediaBrowser.Common.Net;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using MediaBrowser.Model.Net;
using System.Net;

namespace Tvdb
{
    public class TvdbMovieProvider : TvdbBaseProvider<Movie, MovieInfo>, IRemoteMetadataProviderWithOptions<Movie, MovieInfo>, IHasOrder
    {
        /// <summary>
        /// Set in the constructor and read by TvdbMovieImageProvider, so it stays null until this
        /// provider has been built.
        /// </summary>
        internal static TvdbMovieProvider Current { get; private set; }

        private readonly IHttpClient _httpClient;
        private readonly IFileSystem _fileSystem;
        private readonly IServerConfigurationManager _config;

        public TvdbMovieProvider(IHttpClient httpClient, IJsonSerializer jsonSerializer, IFileSystem fileSystem,
            IServerConfigurationManager config)
            : base(jsonSerializer)
        {
            _httpClient = httpClient;
            _fileSystem = fileSystem;
            _config = config;

            Current = this;
        }

        /// <value>The order.</value>
        public int Order => 2;

        public async Task<IEnumerable<RemoteSearchResult>> GetSearchResults(MovieInfo searchInfo, CancellationToken cancellationToken)
        {
            var directoryService = new DirectoryService(_fileSystem);

            // With a Tvdb id, a direct metadata fetch is tried first and returned as the single
            // result; if it yields nothing, control falls through to a name search.
            if (IsValidMovie(searchInfo.ProviderIds))
            {
                var item = await GetMetadata(new RemoteMetadataFetchOptions<MovieInfo>
                {
                    SearchInfo = searchInfo,
                    DirectoryService = directoryService

                }, cancellationToken).ConfigureAwait(false);

                if (item.HasMetadata)
                {
                    return new List<RemoteSearchResult> { item.ToRemoteSearchResult(Name) };
                }
            }

            return await FindItem(searchInfo, "movie", directoryService, cancellationToken).ConfigureAwait(false);
        }

        public async Task<MetadataResult<Movie>> GetMetadata(RemoteMetadataFetchOptions<MovieInfo> options,
            CancellationToken cancellationToken)
        {
            var info = options.SearchInfo;
            // QueriedById starts true and is cleared only when the id has to be found by search.
            var result = new MetadataResult<Movie>
            {
                QueriedById = true,
            };

            // Ids are tracked in this dictionary so that the second IsValidMovie check sees an id
            // supplied by the search.
            var providerIds = new ProviderIdDictionary(info.ProviderIds);

            // If there's no tvdb id start with an item search first.
            if (!IsValidMovie(providerIds))
            {
                result.QueriedById = false;

                // Only the first search hit is used; a hit without a Tvdb id leaves the movie
                // unresolved, and the empty result is returned.
                var searchResult = (await FindItem(info, "movie", options.DirectoryService, cancellationToken).ConfigureAwait(false)).FirstOrDefault();

                if (searchResult != null)
                {
                    var tvdbId = searchResult.GetProviderId(MetadataProviders.Tvdb);
                    if (!string.IsNullOrEmpty(tvdbId))
                    {
                        providerIds[MetadataProviders.Tvdb.ToString()] = tvdbId;
                    }
                }
            }

            cancellationToken.ThrowIfCancellationRequested();

            if (IsValidMovie(providerIds))
            {
                var tvdbId = providerIds[MetadataProviders.Tvdb.ToString()];
                var queriedById = result.QueriedById;
                // FetchMovieData builds a fresh result, so QueriedById is saved beforehand and put
                // back; HasMetadata is true only when a movie record was found.
                result = await FetchMovieData(tvdbId, info.MetadataLanguage, info.MetadataCountryCode, options.DirectoryService, cancellationToken).ConfigureAwait(false);
                result.QueriedById = queriedById;
                result.HasMetadata = result.Item != null;
            }

            return result;
        }

        private async Task<MetadataResult<Movie>> FetchMovieData(string tvdbId, string language, string country, IDirectoryService directoryService, CancellationToken cancellationToken)
        {
            var result = new MetadataResult<Movie>();
            var movieInfo = await EnsureMovieInfo(tvdbId, language, directoryService, cancellationToken).ConfigureAwait(false);

            // When there is no record (for example after a 404 from FetchMainResult), the returned
            // result has a null Item.
            if (movieInfo == null)
            {
                return result;
            }

            result.Item = new Movie();
            AddMovieInfo(result, movieInfo, language, country);

            return result;
        }

        private void AddMovieInfo(MetadataResult<Movie> metadataResult, MovieData data, string language, string country)
        {
            var movie = metadataResult.Item;

            // A missing or unparsable first release date leaves both PremiereDate and
            // ProductionYear unset.
            if (DateTimeOffset.TryParse(data.first_release?.date, out DateTimeOffset released))
            {
                movie.PremiereDate = released;
                movie.ProductionYear = released.Year;
            }

            // Id
            movie.SetProviderId(MetadataProviders.Tvdb, data.id.ToString(CultureInfo.InvariantCulture));
            // Remote ids are written after the Tvdb id and keyed by provider, so a later entry
            // with the same key replaces an earlier one.
            if (data.remoteIds != null)
            {
                foreach (var id in data.remoteIds)
                {
                    var parsedId = id.GetProviderId();
                    movie.ProviderIds[parsedId.Key] = parsedId.Value;
                }
            }

            // The metadata language is mapped to TheTVDB's language code before translations are
            // looked up. The overview is set only from a translation, while the name falls back to
            // the record's own name.
            var preferredLanguage = EntryPoint.Instance.ConvertToTvdbLanguage(language);
            var overviewTranslation = data.translations?.GetOverviewTranslation(preferredLanguage);
            if (overviewTranslation != null)
            {
                movie.Overview = overviewTranslation.overview;
            }
            var nameTranslation = data.translations?.GetNameTranslation(preferredLanguage);
            if (nameTranslation != null)
            {
                movie.Name = nameTranslation.name;
            }
            else
            {
                movie.Name = data.name;
            }

            if (data.trailers != null)
            {
                movie.RemoteTrailers = GetRemoteTrailers(data.trailers, preferredLanguage);
            }

            if (data.genres != null)
            {
                movie.SetGenres(data.genres.Select(i => i.name));
            }

            if (data.studios != null)
            {
                movie.SetStudios(data.studios.Select(i => i.name));
            }

            if (data.contentRatings != null)
            {
                // The rating lookup is shared with the episode provider and chooses by country; a
                // null answer leaves OfficialRating unchanged.
                var rating = TvdbEpisodeProvider.Current.GetContentRating(data.contentRatings, country);

                if (rating != null)
                {
                    movie.OfficialRating = rating.name;
                }
            }

            // People are reset first and then filled from the record's characters.
            metadataResult.ResetPeople();

            if (data.characters != null)
            {
                var people = GetPersonInfos(data.characters);

                foreach (var person in people)
                {
                    metadataResult.AddPerson(person);
                }
            }
        }

        internal async Task<MovieData> EnsureMovieInfo(string tvdbId, string language, IDirectoryService directoryService, CancellationToken cancellationToken)
        {
            // Precondition: the id must be non-empty, since it forms both the cache key and the
            // file path.
            if (string.IsNullOrEmpty(tvdbId))
            {
                throw new ArgumentNullException(nameof(tvdbId));
            }

            var dataFilePath = GetDataFilePath(tvdbId, language);

            var cacheKey = dataFilePath;

            // Lookup order is the per-refresh cache keyed by the file path, then the disk file if
            // it was written within MetadataRefreshCacheTime, then the API. A download is saved to
            // disk only when it is non-null.
            if (!directoryService.TryGetFromCache(cacheKey, out MovieData movieInfo))
            {
                var fileInfo = _fileSystem.GetFileSystemInfo(dataFilePath);

                if (fileInfo.Exists && (DateTimeOffset.UtcNow - _fileSystem.GetLastWriteTimeUtc(fileInfo) <= EntryPoint.MetadataRefreshCacheTime))
                {
                    movieInfo = await JsonSerializer.DeserializeFromFileAsync<MovieData>(dataFilePath).ConfigureAwait(false);
                }

                if (movieInfo == null)
                {
                    movieInfo = await FetchMainResult(tvdbId, language, cancellationToken).ConfigureAwait(false);
                    if (movieInfo != null)
                    {
                        _fileSystem.CreateDirectory(_fileSystem.GetDirectoryName(dataFilePath));
                        JsonSerializer.SerializeToFile(movieInfo, dataFilePath);
                    }
                }

                // The outcome is stored in the cache whether or not it is null.
                directoryService.AddOrUpdateCache(cacheKey, movieInfo);
            }

            return movieInfo;
        }

        internal async Task<MovieData> FetchMainResult(string id, string language, CancellationToken cancellationToken)
        {
            // For id 123 the request is EntryPoint.BaseUrl +
            // "/movies/123/extended?meta=translations", which asks for the extended record with
            // translations included.
            string url = EntryPoint.BaseUrl + "/movies/" + id + "/extended?meta=translations";

            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                using (var response = await EntryPoint.Instance.GetResponse(new HttpRequestOptions
                {
                    Url = url,
                    CancellationToken = cancellationToken,
                }, "GET").ConfigureAwait(false))
                using (var json = response.Content)
                {
                    var obj = await JsonSerializer.DeserializeFromStreamAsync<MovieResponse>(json).ConfigureAwait(false);
                    // A response that reports failure throws here instead of returning partial
                    // data, and cancellation is checked again after the body is read.
                    obj.ThrowIfNotSuccessful();
                    cancellationToken.ThrowIfCancellationRequested();
                    return obj.data;
                }
            }
            catch (HttpException ex)
            {
                // Only a 404 is treated as "no such movie" and returns null; every other HTTP
                // error propagates to the caller.
                if (ex.StatusCode.HasValue
                    && ex.StatusCode.Value == HttpStatusCode.NotFound)
                {
                    return null;
                }
                throw;
            }
        }

        internal static string GetMovieDataPath(IApplicationPaths appPaths)
        {
            return Path.Combine(appPaths.CachePath, "tvdb-movies");
        }

        internal static string GetMovieDataPath(IApplicationPaths appPaths, string tvdbId)
        {
            return Path.Combine(GetMovieDataPath(appPaths), tvdbId);
        }

        internal string GetDataFilePath(string tvdbId, string preferredLanguage)
        {
            if (string.IsNullOrEmpty(tvdbId))
            {
                throw new ArgumentNullException(nameof(tvdbId));
            }

            var dataPath = GetMovieDataPath(_config.ApplicationPaths, tvdbId);

            const string filename = "movie.json";

            return Path.Combine(dataPath, filename);
        }

        internal static bool IsValidMovie(Dictionary<string, string> providerIds)
        {
            // Returns true only when a Tvdb key exists and its value is not blank, so "  " counts
            // as missing.
            if (providerIds.TryGetValue(MetadataProviders.Tvdb.ToString(), out string id) && !string.IsNullOrWhiteSpace(id))
            {
                return true;
            }

            return false;
        }

        public Task<HttpResponseInfo> GetImageResponse(string url, CancellationToken cancellationToken)
        {
            // Unlike the image providers' versions, this request sets BufferContent to false.
            return _httpClient.GetResponse(new HttpRequestOptions
            {
                CancellationToken = cancellationToken,
                Url = url,
                BufferContent = false
            });
        }
    }
}
