/*
 * Supplies series-level Tvdb artwork. For a Series whose provider ids pass
 * TvdbSeriesProvider.IsValidSeries, GetImages loads the series record through
 * TvdbSeriesProvider.Current.EnsureSeriesInfo in the preferred image language. It then hands the
 * record's artworks list to the inherited GetImages of BaseImageProvider. Any other case returns
 * an empty array, including a missing record, a missing artworks list, or a file or IO error.
 */
using MediaBrowser.Common.Net;
using MediaBrowser.Controller.Entities;
using MediaBrowser.Controller.Entities.TV;
using MediaBrowser.Controller.Library;
using MediaBrowser.Controller.Providers;
using MediaBrowser.Model.Configuration;
using MediaBrowser.Model.Dto;
using MediaBrowser.Model.Entities;
using MediaBrowser.Model.Logging;
using MediaBrowser.Model.Providers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Tvdb
{
    public class TvdbSeriesImageProvider : BaseImageProvider, IRemoteImageProviderWithOptions, IHasOrder
    {
        private readonly IHttpClient _httpClient;

        public TvdbSeriesImageProvider(IHttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        #region IHasOrder Members

        /// <summary>
        /// Gets the order.
        /// </summary>
        /// <value>The order.</value>
        public int Order => 0;

        #endregion

        public bool Supports(BaseItem item)
        {
            return item is Series;
        }

        /// <summary>
        /// Lists five image types: the three the season provider offers, plus Logo and Thumb.
        /// </summary>
        public IEnumerable<ImageType> GetSupportedImages(BaseItem item)
        {
            return new List<ImageType>
            {
                ImageType.Primary,
                ImageType.Banner,
                ImageType.Backdrop,
                ImageType.Logo,
                ImageType.Thumb
            };
        }

        public async Task<IEnumerable<RemoteImageInfo>> GetImages(RemoteImageFetchOptions options, CancellationToken cancellationToken)
        {
            var item = options.Item;

            if (TvdbSeriesProvider.IsValidSeries(item.ProviderIds))
            {
                var language = item.GetPreferredImageLanguage(options.LibraryOptions);

                try
                {
                    var seriesData = await TvdbSeriesProvider.Current.EnsureSeriesInfo(
                        item.GetProviderId(MetadataProviders.Tvdb),
                        language,
                        options.DirectoryService,
                        cancellationToken).ConfigureAwait(false);

                    // A null record and a null artworks list both end in the empty array below.
                    if (seriesData?.artworks != null)
                    {
                        return GetImages(seriesData.artworks);
                    }
                }
                catch (FileNotFoundException)
                {

                }
                catch (IOException)
                {

                }
            }

            return Array.Empty<RemoteImageInfo>();
        }

        /// <summary>
        /// This overload has no fetch options and always returns no images; lookups go through the
        /// options overload.
        /// </summary>
        public Task<IEnumerable<RemoteImageInfo>> GetImages(BaseItem item, LibraryOptions libraryOptions, CancellationToken cancellationToken)
        {
            return Task.FromResult<IEnumerable<RemoteImageInfo>>(Array.Empty<RemoteImageInfo>());
        }

        /// <summary>
        /// Fetches a chosen image URL with the injected client, setting only the URL and the
        /// cancellation token.
        /// </summary>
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
