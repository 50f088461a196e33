/*
 * Supplies a single primary photo for people who carry a Tvdb id. GetImages looks the person up
 * through TvdbPersonProvider.Current.EnsurePersonInfo with the request's directory service, then
 * wraps the record's image field as one RemoteImageInfo. A missing id, a missing record or an
 * empty image field yields an empty list. GetImageResponse downloads whichever URL is chosen.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MediaBrowser.Common.Net;
using MediaBrowser.Controller.Configuration;
using MediaBrowser.Controller.Entities;
using MediaBrowser.Controller.Library;
using MediaBrowser.Controller.Providers;
using MediaBrowser.Model.Configuration;
using MediaBrowser.Model.Entities;
using MediaBrowser.Model.IO;
using MediaBrowser.Model.Providers;

namespace Tvdb
{
    public class TvdbPersonImageProvider : IRemoteImageProviderWithOptions, IHasOrder
    {
        private readonly IServerConfigurationManager _config;
        private readonly ILibraryManager _libraryManager;
        private readonly IHttpClient _httpClient;
        private readonly IFileSystem _fileSystem;

        public TvdbPersonImageProvider(IServerConfigurationManager config, ILibraryManager libraryManager, IHttpClient httpClient, IFileSystem fileSystem)
        {
            _config = config;
            _libraryManager = libraryManager;
            _httpClient = httpClient;
            _fileSystem = fileSystem;
        }

        /// <summary>
        /// Reports the series provider's name, so these images carry the same provider label as the
        /// other Tvdb lookups.
        /// </summary>
        public string Name
        {
            get { return TvdbSeriesProvider.ProviderName; }
        }

        public bool Supports(BaseItem item)
        {
            return item is MediaBrowser.Controller.Entities.Person;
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
            var id = options.Item.GetProviderId(MetadataProviders.Tvdb);

            // An empty or missing id skips the lookup instead of querying with a blank id.
            if (!string.IsNullOrEmpty(id))
            {
                var personData = await TvdbPersonProvider.Current.EnsurePersonInfo(id, options.DirectoryService, cancellationToken).ConfigureAwait(false);
                if (personData != null)
                {
                    return GetImages(personData);
                }
            }

            return new List<RemoteImageInfo>();
        }

        private List<RemoteImageInfo> GetImages(PersonData data)
        {
            var list = new List<RemoteImageInfo>();

            if (!string.IsNullOrEmpty(data.image))
            {
                // The image value is passed on as the URL exactly as stored, without going through
                // TvdbHelper.GetImageUrl.
                list.Add(new RemoteImageInfo
                {
                    Type = ImageType.Primary,
                    Url = data.image,
                    ProviderName = Name
                });
            }

            return list;
        }

        /// <summary>
        /// Order is 1, a lower value than TvdbMovieProvider's 2 in the IHasOrder ranking.
        /// </summary>
        public int Order => 1;

        public Task<HttpResponseInfo> GetImageResponse(string url, CancellationToken cancellationToken)
        {
            // Image downloads set only the URL and cancellation token; no other request options
            // are given.
            return _httpClient.GetResponse(new HttpRequestOptions
            {
                CancellationToken = cancellationToken,
                Url = url
            });
        }
    }
}
