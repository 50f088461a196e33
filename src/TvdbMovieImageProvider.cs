/*
 * Supplies movie artwork from TheTVDB, but only for movies that already carry a Tvdb id. It makes
 * no API call itself: it asks the TvdbMovieProvider instance for the movie record, which comes
 * from the directory-service cache, a fresh disk copy or a download. The record's artworks are
 * then turned into image entries, and any other outcome yields an empty list.
 */
using MediaBrowser.Controller.Entities;
using MediaBrowser.Controller.Providers;
using MediaBrowser.Model.Configuration;
using MediaBrowser.Model.Entities;
using MediaBrowser.Model.Providers;
using MediaBrowser.Common.Net;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MediaBrowser.Controller.Entities.Movies;
using System.IO;

namespace Tvdb
{
    public class TvdbMovieImageProvider : BaseImageProvider, IRemoteImageProviderWithOptions
    {
        private readonly IHttpClient _httpClient;
        public TvdbMovieImageProvider(IHttpClient httpClient)
            : base()
        {
            _httpClient = httpClient;
        }
        public bool Supports(BaseItem item)
        {
            return item is Movie;
        }

        public IEnumerable<ImageType> GetSupportedImages(BaseItem item)
        {
            return new List<ImageType>
            {
                ImageType.Primary,
                ImageType.Banner,
                ImageType.Backdrop,
                ImageType.Logo,
                ImageType.Art
            };
        }
        public async Task<IEnumerable<RemoteImageInfo>> GetImages(RemoteImageFetchOptions options, CancellationToken cancellationToken)
        {
            var item = options.Item;
            string language = null;
            string movieTvdbId = null;

            if (TvdbMovieProvider.IsValidMovie(item.ProviderIds))
            {
                language = item.GetPreferredImageLanguage(options.LibraryOptions);

                // Process images
                movieTvdbId = item.GetProviderId(MetadataProviders.Tvdb);

                try
                {
                    // This relies on TvdbMovieProvider.Current, which is set when that provider is
                    // constructed, so the provider must exist before images are requested.
                    var movieInfo = await TvdbMovieProvider.Current.EnsureMovieInfo(movieTvdbId, language, options.DirectoryService, cancellationToken).ConfigureAwait(false);

                    // A missing record (null, as after a 404) or a record without artworks falls
                    // through to the empty result.
                    if (movieInfo?.artworks != null)
                    {
                        return GetImages(movieInfo.artworks);
                    }
                }
                catch (FileNotFoundException)
                {
                    // Don't fail the provider because this will just keep on going and going.
                }
                catch (IOException)
                {

                }
            }

            return Array.Empty<RemoteImageInfo>();
        }

        public Task<HttpResponseInfo> GetImageResponse(string url, CancellationToken cancellationToken)
        {
            // Downloads a chosen image URL, setting only the URL and cancellation token; unlike
            // TvdbMovieProvider's version, it does not set BufferContent.
            return _httpClient.GetResponse(new HttpRequestOptions
            {
                CancellationToken = cancellationToken,
                Url = url
            });
        }
    }
}
