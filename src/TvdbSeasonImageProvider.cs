/*
 * Finds season artwork on Tvdb for a Season item. GetImages loads the parent series record through
 * TvdbSeriesProvider.Current.EnsureSeriesInfo in the series' preferred image language and works
 * out the Tvdb season id. It then keeps only artworks tagged with that season whose type maps to
 * Banner, Primary or Backdrop. File and IO errors while loading give an empty list.
 * GetImageResponse downloads a chosen image URL through the injected HTTP client.
 */
using MediaBrowser.Common.Net;
using MediaBrowser.Controller.Configuration;
using MediaBrowser.Controller.Entities;
using MediaBrowser.Controller.Entities.TV;
using MediaBrowser.Controller.Providers;
using MediaBrowser.Model.Configuration;
using MediaBrowser.Model.Dto;
using MediaBrowser.Model.Entities;
using MediaBrowser.Model.IO;
using MediaBrowser.Model.Providers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Tvdb
{
    public class TvdbSeasonImageProvider : IRemoteImageProviderWithOptions, IHasOrder
    {
        private readonly IServerConfigurationManager _config;
        private readonly IHttpClient _httpClient;
        private readonly IFileSystem _fileSystem;

        public TvdbSeasonImageProvider(IServerConfigurationManager config, IHttpClient httpClient, IFileSystem fileSystem)
        {
            _config = config;
            _httpClient = httpClient;
            _fileSystem = fileSystem;
        }

        #region IHasOrder Members

        /// <summary>
        /// Gets the order.
        /// </summary>
        /// <value>The order.</value>
        public int Order => 0;

        #endregion

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name => TvdbSeriesProvider.ProviderName;

        public bool Supports(BaseItem item)
        {
            return item is Season;
        }

        public IEnumerable<ImageType> GetSupportedImages(BaseItem item)
        {
            return new List<ImageType>
            {
                ImageType.Primary,
                ImageType.Banner,
                ImageType.Backdrop
            };
        }

        public async Task<IEnumerable<RemoteImageInfo>> GetImages(RemoteImageFetchOptions options, CancellationToken cancellationToken)
        {
            var season = (Season)options.Item;
            var series = season.Series;

            // Needs a parent series and either a season number or a stored Tvdb season id;
            // otherwise no lookup is attempted.
            if (series != null && (season.IndexNumber.HasValue || season.HasProviderId(MetadataProviders.Tvdb)))
            {
                // The series' provider ids must pass IsValidSeries before the series record is
                // requested.
                if (TvdbSeriesProvider.IsValidSeries(series.ProviderIds))
                {
                    var language = series.GetPreferredImageLanguage(options.LibraryOptions);

                    try
                    {
                        var seriesData = await TvdbSeriesProvider.Current.EnsureSeriesInfo(
                            series.GetProviderId(MetadataProviders.Tvdb),
                            language,
                            options.DirectoryService,
                            cancellationToken).ConfigureAwait(false);

                        if (seriesData == null)
                        {
                            return new List<RemoteImageInfo>();
                        }

                        // Tries three sources in order: the season's own Tvdb id, then the season
                        // with this number under the type for the series' display order, then the
                        // same number under the default order's type. Because ?? stops at the
                        // first non-null value, IndexNumber.Value is read only when no Tvdb id is
                        // stored, and the condition above then guarantees it has a value. Example:
                        // season 2 of a series shown in another order, with no matching season of
                        // that type, falls back to the default-type season 2.
                        var tvdbId = season.GetProviderId(MetadataProviders.Tvdb) ??
                            GetSeasonId(seriesData,
                                TvdbEpisodeProvider.GetSeasonType(season.Series?.DisplayOrder ?? SeriesDisplayOrder.Default),
                                season.IndexNumber.Value) ??
                            GetSeasonId(seriesData,
                                TvdbEpisodeProvider.GetSeasonType(SeriesDisplayOrder.Default),
                                season.IndexNumber.Value);

                        // An empty stored id also counts as not found.
                        if (string.IsNullOrEmpty(tvdbId))
                        {
                            return new List<RemoteImageInfo>();
                        }

                        return GetImages(seriesData, tvdbId);
                    }
                    catch (FileNotFoundException)
                    {

                    }
                    catch (IOException)
                    {

                    }
                }
            }

            return Array.Empty<RemoteImageInfo>();
        }

        /// <summary>
        /// This overload has no fetch options and always returns no images.
        /// </summary>
        public Task<IEnumerable<RemoteImageInfo>> GetImages(BaseItem item, LibraryOptions libraryOptions, CancellationToken cancellationToken)
        {
            return Task.FromResult<IEnumerable<RemoteImageInfo>>(Array.Empty<RemoteImageInfo>());
        }

        /// <summary>
        /// Matches the season number exactly and the season type name case-insensitively, and the
        /// first match wins. Its numeric id is returned as an invariant-culture string, the same
        /// form GetImages uses for artwork season ids.
        /// </summary>
        private string GetSeasonId(SeriesData data, string seasonType, int seasonNumber)
        {
            foreach (var season in data.seasons)
            {
                if (seasonNumber == season.number && string.Equals(season.type.type, seasonType, StringComparison.OrdinalIgnoreCase))
                {
                    return season.id.ToString(CultureInfo.InvariantCulture);
                }
            }

            return null;
        }

        private List<RemoteImageInfo> GetImages(SeriesData data, string seasonId)
        {
            var list = new List<RemoteImageInfo>();

            foreach (var image in data.artworks)
            {
                // Artwork without a season id belongs to the series as a whole and is skipped.
                if (image.seasonId.HasValue)
                {
                    if (string.Equals(seasonId, image.seasonId.Value.ToString(CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase))
                    {
                        var remoteImageInfo = new RemoteImageInfo();

                        // Only types 6, 7 and 8 are kept, mapped to Banner, Primary and Backdrop.
                        // The continue skips every other artwork before anything is added.
                        switch (image.type)
                        {
                            case 6:
                                remoteImageInfo.Type = ImageType.Banner;
                                break;
                            case 7:
                                remoteImageInfo.Type = ImageType.Primary;
                                break;
                            case 8:
                                remoteImageInfo.Type = ImageType.Backdrop;
                                break;
                            default:
                                continue;
                        }

                        remoteImageInfo.Url = image.image;
                        remoteImageInfo.ThumbnailUrl = image.thumbnail;

                        // Size is copied only when both dimensions are positive, so partly known
                        // sizes stay unset.
                        if (image.height > 0 && image.width > 0)
                        {
                            remoteImageInfo.Height = image.height;
                            remoteImageInfo.Width = image.width;
                        }

                        // A zero or negative score leaves the image unrated.
                        if (image.score > 0)
                        {
                            remoteImageInfo.CommunityRating = image.score;
                            remoteImageInfo.RatingType = RatingType.Score;
                        }

                        remoteImageInfo.Language = image.language;
                        // Non-empty languages are converted through
                        // EntryPoint.Instance.ConvertToServerLanguage; null or empty stays as it
                        // is.
                        if (!string.IsNullOrEmpty(remoteImageInfo.Language))
                        {
                            remoteImageInfo.Language = EntryPoint.Instance.ConvertToServerLanguage(remoteImageInfo.Language);
                        }
                        remoteImageInfo.ProviderName = Name;

                        list.Add(remoteImageInfo);
                    }
                }
            }

            return list;
        }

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
