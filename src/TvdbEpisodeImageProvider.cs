/*
 * Supplies one primary image for episodes by reusing the episode lookup in
 * TvdbEpisodeProvider.Current. GetImages passes the episode's lookup info, built for the current
 * library options, to GetEpisodeData and reads the first item of the returned tuple. It then turns
 * that item's image path into a full URL with TvdbHelper.GetImageUrl. The image bytes are later
 * fetched through GetImageResponse with the injected HTTP client.
 */
using MediaBrowser.Common.Net;
using MediaBrowser.Controller.Configuration;
using MediaBrowser.Controller.Entities;
using MediaBrowser.Controller.Entities.TV;
using MediaBrowser.Controller.Providers;
using MediaBrowser.Model.Configuration;
using MediaBrowser.Model.Entities;
using MediaBrowser.Model.Providers;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MediaBrowser.Model.IO;

namespace Tvdb
{
    public class TvdbEpisodeImageProvider : IRemoteImageProviderWithOptions
    {
        private readonly IServerConfigurationManager _config;
        private readonly IHttpClient _httpClient;
        private readonly IFileSystem _fileSystem;

        public TvdbEpisodeImageProvider(IServerConfigurationManager config, IHttpClient httpClient, IFileSystem fileSystem)
        {
            _config = config;
            _httpClient = httpClient;
            _fileSystem = fileSystem;
        }

        public string Name => TvdbSeriesProvider.ProviderName;

        public bool Supports(BaseItem item)
        {
            return item is Episode;
        }

        public IEnumerable<ImageType> GetSupportedImages(BaseItem item)
        {
            return new List<ImageType>
            {
                 ImageType.Primary
            };
        }

        public async Task<IEnumerable<RemoteImageInfo>> GetImages(RemoteImageFetchOptions options, CancellationToken cancellationToken)
        {
            // The cast relies on Supports, which accepts only Episode items.
            var episode = (Episode)options.Item;
            var lib = options.LibraryOptions;

            var result = await TvdbEpisodeProvider.Current
                .GetEpisodeData(episode.GetLookupInfo(lib), false, options.DirectoryService, cancellationToken)
                .ConfigureAwait(false);

            // When no episode data is found, Item1 is null and the method returns an empty list.
            var episodeResult = result.Item1;

            var list = new List<RemoteImageInfo>();

            if (episodeResult != null && !string.IsNullOrEmpty(episodeResult.image))
            {
                list.Add(new RemoteImageInfo
                {
                    Type = ImageType.Primary,
                    Url = NormalizeImage(episodeResult.image),
                    ProviderName = Name
                });
            }

            return list;
        }

        /// <summary>
        /// Only the overload that takes RemoteImageFetchOptions returns images. This one always
        /// throws.
        /// </summary>
        public Task<IEnumerable<RemoteImageInfo>> GetImages(BaseItem item, LibraryOptions libraryOptions, CancellationToken cancellationToken)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// An empty path gives null, so no partial URL is built.
        /// </summary>
        private string NormalizeImage(string image)
        {
            if (string.IsNullOrEmpty(image))
            {
                return null;
            }

            return TvdbHelper.GetImageUrl(image);
        }

        /// <summary>
        /// Order is 0 in the server's ranking of image providers.
        /// </summary>
        public int Order => 0;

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
