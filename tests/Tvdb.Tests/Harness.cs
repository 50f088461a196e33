/*
 * Test harness: starts the API stand-in once on a free 127.0.0.1 port, with two episodes a page so
 * that episode lists come in several pages, creates the server stand-in over it as the program
 * does, and calls the plug-in's parts through the SDK interfaces the server finds them by.
 */
using MediaBrowser.Common.Net;
using MediaBrowser.Controller.Entities;
using MediaBrowser.Controller.Providers;
using MediaBrowser.Model.Configuration;
using MediaBrowser.Model.Entities;
using MediaBrowser.Model.Providers;
using MediaServer;
using System.Text;
using HttpRequestOptions = MediaBrowser.Common.Net.HttpRequestOptions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tvdb.Tests
{
    public static class Harness
    {
        private static readonly Lazy<string> _apiUrl = new Lazy<string>(() =>
        {
            var app = TvdbApi.TvdbApiServer.Build(new[] { "--urls", "http://127.0.0.1:0", "--TVDB_PAGE_SIZE", "2" });
            app.StartAsync().GetAwaiter().GetResult();
            return app.Urls.First();
        });

        public static string ApiUrl => _apiUrl.Value;

        public static string NewFolder()
        {
            return Path.Combine(Path.GetTempPath(), "tvdb-tests", Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// A new server whose plug-in has no token yet.
        /// </summary>
        public static Server NewServer(IHttpClient httpClient = null, string cachePath = null)
        {
            EntryPoint.BearerToken = null;
            return new Server(httpClient ?? new ServerHttpClient(ApiUrl), cachePath ?? NewFolder());
        }

        public static ProviderIdDictionary Ids(string key, string value)
        {
            return new ProviderIdDictionary { [key] = value };
        }

        public static Task<IEnumerable<RemoteSearchResult>> Search<TItem, TLookup>(this Server server, TLookup info)
            where TItem : BaseItem
            where TLookup : ItemLookupInfo
        {
            return server.Part<IRemoteMetadataProviderWithOptions<TItem, TLookup>>().GetSearchResults(info, CancellationToken.None);
        }

        public static Task<MetadataResult<TItem>> Metadata<TItem, TLookup>(this Server server, TLookup info)
            where TItem : BaseItem
            where TLookup : ItemLookupInfo
        {
            var options = new RemoteMetadataFetchOptions<TLookup> { SearchInfo = info, DirectoryService = new DirectoryService(server.FileSystem) };
            return server.Part<IRemoteMetadataProviderWithOptions<TItem, TLookup>>().GetMetadata(options, CancellationToken.None);
        }

        public static async Task<List<RemoteImageInfo>> Images(this Server server, BaseItem item)
        {
            var options = new RemoteImageFetchOptions { Item = item, LibraryOptions = new LibraryOptions(), DirectoryService = new DirectoryService(server.FileSystem) };
            var images = await server.Parts<IRemoteImageProviderWithOptions>().Single(i => i.Supports(item)).GetImages(options, CancellationToken.None);
            return images.ToList();
        }
    }

    /// <summary>
    /// Passes requests on to the server stand-in's client and records them; answers the first
    /// FailedLogins logins with a failure, as the database does for a refused key.
    /// </summary>
    public class RecordingHttpClient : IHttpClient
    {
        private readonly IHttpClient _inner = new ServerHttpClient(Harness.ApiUrl);

        public List<HttpRequestOptions> Requests { get; } = new List<HttpRequestOptions>();
        public int FailedLogins { get; set; }

        public Task<HttpResponseInfo> GetResponse(HttpRequestOptions options)
        {
            return SendAsync(options, "GET");
        }

        public Task<HttpResponseInfo> SendAsync(HttpRequestOptions options, string httpMethod)
        {
            Requests.Add(options);
            if (options.Url.EndsWith("/login", StringComparison.Ordinal) && FailedLogins-- > 0)
            {
                var body = Encoding.UTF8.GetBytes("{\"status\": \"failure\", \"message\": \"Unauthorized\"}");
                return Task.FromResult(new HttpResponseInfo { Content = new MemoryStream(body) });
            }
            return _inner.SendAsync(options, httpMethod);
        }
    }
}
