/*
 * Supplies person metadata from the Tvdb service. GetMetadata resolves an id, loads the person
 * record through EnsurePersonInfo and copies its name, birthplace, birth and death dates and id
 * onto a new Person. EnsurePersonInfo checks the refresh's directory service cache first, then a
 * JSON file under the cache path while that file is younger than
 * EntryPoint.MetadataRefreshCacheTime. Only after both does it call FetchMainResult, which
 * requests the people extended endpoint through EntryPoint.Instance, and it writes the result back
 * to disk. A 404 at any stage yields an empty result rather than an exception.
 */
using MediaBrowser.Common.Configuration;
using MediaBrowser.Common.Net;
using MediaBrowser.Controller.Configuration;
using MediaBrowser.Controller.Entities;
using MediaBrowser.Controller.Providers;
using MediaBrowser.Model.Dto;
using MediaBrowser.Model.Entities;
using MediaBrowser.Model.IO;
using MediaBrowser.Model.Logging;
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
    public class TvdbPersonProvider : IRemoteMetadataProviderWithOptions<Person, PersonLookupInfo>
    {
        private readonly IJsonSerializer _jsonSerializer;
        private readonly IFileSystem _fileSystem;
        private readonly IServerConfigurationManager _configurationManager;
        private readonly IHttpClient _httpClient;
        private readonly ILogger _logger;

        /// <summary>
        /// Set by the constructor, so it holds whichever instance was built last and is null until
        /// one exists.
        /// </summary>
        internal static TvdbPersonProvider Current { get; private set; }

        /// <summary>
        /// Fixed culture for formatting the numeric Tvdb id, so the stored provider id does not
        /// depend on the current thread culture.
        /// </summary>
        private readonly CultureInfo _usCulture = new CultureInfo("en-US");

        public TvdbPersonProvider(IFileSystem fileSystem, IServerConfigurationManager configurationManager, IJsonSerializer jsonSerializer, IHttpClient httpClient, ILogger logger)
        {
            _fileSystem = fileSystem;
            _configurationManager = configurationManager;
            _jsonSerializer = jsonSerializer;
            _httpClient = httpClient;
            _logger = logger;

            Current = this;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name => TvdbSeriesProvider.ProviderName;

        /// <summary>
        /// Returns at most one result, and only when the lookup info already carries a Tvdb id.
        /// That id is resolved through GetMetadata with a fresh DirectoryService, so no cache from
        /// an ongoing refresh is shared. Without an id, or when nothing is found, the list is
        /// empty.
        /// </summary>
        public async Task<IEnumerable<RemoteSearchResult>> GetSearchResults(PersonLookupInfo searchInfo, CancellationToken cancellationToken)
        {
            if (searchInfo.HasProviderId(MetadataProviders.Tvdb))
            {
                var directoryService = new DirectoryService(_fileSystem);

                var result = await GetMetadata(new RemoteMetadataFetchOptions<PersonLookupInfo>
                {
                    SearchInfo = searchInfo,
                    DirectoryService = directoryService

                }, cancellationToken).ConfigureAwait(false);

                if (result.HasMetadata)
                {
                    return new List<RemoteSearchResult> { result.ToRemoteSearchResult(Name) };
                }
            }

            return new List<RemoteSearchResult>();
        }

        /// <summary>
        /// An id missing from the lookup info is sought through GetTvdbId. If it is still empty,
        /// the result comes back with HasMetadata false and no Item.
        /// </summary>
        public async Task<MetadataResult<Person>> GetMetadata(RemoteMetadataFetchOptions<PersonLookupInfo> options, CancellationToken cancellationToken)
        {
            var info = options.SearchInfo;
            var id = info.GetProviderId(MetadataProviders.Tvdb);
            if (string.IsNullOrEmpty(id))
            {
                id = await GetTvdbId(info, cancellationToken).ConfigureAwait(false);
            }

            var result = new MetadataResult<Person>();

            if (!string.IsNullOrEmpty(id))
            {
                PersonData item;

                try
                {
                    item = await EnsurePersonInfo(id, options.DirectoryService, cancellationToken).ConfigureAwait(false);
                }
                catch (HttpException ex)
                {
                    // Only a 404 is treated as an unknown person. Any other HTTP failure,
                    // including one without a status code, propagates to the caller.
                    if (ex.StatusCode.HasValue)
                    {
                        if (ex.StatusCode.Value == HttpStatusCode.NotFound)
                        {
                            return result;
                        }
                    }

                    throw;
                }

                // FetchMainResult already turns a 404 into null.
                if (item == null)
                {
                    return result;
                }

                var person = new Person();

                person.Name = item.name;
                if (!string.IsNullOrWhiteSpace(item.birthPlace))
                {
                    person.ProductionLocations = new[] { item.birthPlace };
                }
                // Birth and death are optional: a missing or unparsable string leaves PremiereDate
                // or EndDate unset. The same date variable is reused for the second parse.
                if (DateTimeOffset.TryParse(item.birth, out DateTimeOffset date))
                {
                    person.PremiereDate = date;
                }
                if (DateTimeOffset.TryParse(item.death, out date))
                {
                    person.EndDate = date;
                }
                // The id comes from the fetched record, not the requested one, and is formatted
                // with the en-US culture.
                person.SetProviderId(MetadataProviders.Tvdb, item.id.ToString(_usCulture));

                result.HasMetadata = true;
                result.Item = person;
            }

            return result;
        }

        /// <summary>
        /// This overload has no fetch options and always returns an empty result; lookups go
        /// through the options overload.
        /// </summary>
        public Task<MetadataResult<Person>> GetMetadata(PersonLookupInfo info, CancellationToken cancellationToken)
        {
            return Task.FromResult(new MetadataResult<Person>());
        }

        /// <summary>
        /// Goes through GetSearchResults, which only returns an entry when info already holds a
        /// Tvdb id. It takes the first entry's Tvdb id, or null when the list is empty.
        /// </summary>
        private async Task<string> GetTvdbId(PersonLookupInfo info, CancellationToken cancellationToken)
        {
            var results = await GetSearchResults(info, cancellationToken).ConfigureAwait(false);

            return results.Select(i => i.GetProviderId(MetadataProviders.Tvdb)).FirstOrDefault();
        }

        internal async Task<PersonData> EnsurePersonInfo(string id, IDirectoryService directoryService, CancellationToken cancellationToken)
        {
            // The id also feeds GetDataPath, whose first-character folder needs at least one
            // character.
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException(nameof(id));
            }

            var dataFilePath = GetDataFilePath(_configurationManager.ApplicationPaths, id);

            var cacheKey = dataFilePath;
            PersonData info;

            // The cache key is the data file path, so all lookups of one id within a directory
            // service share one entry.
            if (!directoryService.TryGetFromCache(cacheKey, out info))
            {
                var fileinfo = _fileSystem.GetFileSystemInfo(dataFilePath);

                // The disk copy is used only while its last write is within
                // EntryPoint.MetadataRefreshCacheTime of now. An older or missing file falls
                // through to a network fetch.
                if (fileinfo.Exists && DateTimeOffset.UtcNow - _fileSystem.GetLastWriteTimeUtc(fileinfo) <= EntryPoint.MetadataRefreshCacheTime)
                {
                    info = await _jsonSerializer.DeserializeFromFileAsync<PersonData>(dataFilePath).ConfigureAwait(false);
                }

                if (info == null)
                {
                    info = await FetchMainResult(id, cancellationToken).ConfigureAwait(false);

                    // A null fetch (a 404) writes no file, so the next refresh tries the network
                    // again. The directory is created first so SerializeToFile has somewhere to
                    // write.
                    if (info != null)
                    {
                        _fileSystem.CreateDirectory(_fileSystem.GetDirectoryName(dataFilePath));
                        _jsonSerializer.SerializeToFile(info, dataFilePath);
                    }
                }

                // Stores the result even when it is null, so later calls with the same directory
                // service skip the disk and network for this id.
                directoryService.AddOrUpdateCache(cacheKey, info);
            }

            return info;
        }

        internal async Task<PersonData> FetchMainResult(string id, CancellationToken cancellationToken)
        {
            var url = EntryPoint.BaseUrl + "/people/" + id + "/extended";

            // Stops before any request is sent if cancellation was already asked for.
            cancellationToken.ThrowIfCancellationRequested();

            PersonData mainResult;

            try
            {
                using (var response = await EntryPoint.Instance.GetResponse(new HttpRequestOptions

                {
                    Url = url,
                    CancellationToken = cancellationToken

                }, "GET").ConfigureAwait(false))
                {
                    using (var json = response.Content)
                    {
                        var root = await _jsonSerializer.DeserializeFromStreamAsync<PersonResponse>(json).ConfigureAwait(false);
                        // Raises when the response body reports failure; the person record itself
                        // is read from the data field.
                        root.ThrowIfNotSuccessful();

                        mainResult = root.data;
                    }
                }
            }
            catch (HttpException ex)
            {
                if (ex.StatusCode.HasValue)
                {
                    if (ex.StatusCode.Value == HttpStatusCode.NotFound)
                    {
                        return null;
                    }
                }
                throw;
            }

            // Checked again so that a cancellation during the download discards the parsed result
            // instead of letting it be cached.
            cancellationToken.ThrowIfCancellationRequested();

            return mainResult;
        }

        private static string GetDataPath(IApplicationPaths appPaths, string tvdbId)
        {
            // Buckets folders by the first character of the id: id 12345 ends up at
            // tvdb-people/1/12345/info.json under the cache path.
            var letterPath = Path.Combine(GetPersonsDataPath(appPaths), tvdbId.Substring(0, 1));

            return Path.Combine(letterPath, tvdbId);
        }

        internal static string GetDataFilePath(IApplicationPaths appPaths, string tvdbId)
        {
            var dataPath = GetDataPath(appPaths, tvdbId);

            var filename = "info.json";

            return Path.Combine(dataPath, filename);
        }

        private static string GetPersonsDataPath(IApplicationPaths appPaths)
        {
            return Path.Combine(appPaths.CachePath, "tvdb-people");
        }

        /// <summary>
        /// Gets the image response.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Task{HttpResponseInfo}.</returns>
        public Task<HttpResponseInfo> GetImageResponse(string url, CancellationToken cancellationToken)
        {
            return _httpClient.GetResponse(new HttpRequestOptions
            {
                CancellationToken = cancellationToken,
                Url = url
            });
        }
    }
}
