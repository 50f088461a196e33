/*
 * Converts a list of database artwork records into the server's remote image descriptions, keeping
 * only records whose type code maps to a server image type. Each kept record carries its URLs,
 * plus its size and score where present. Its language is converted through the shared EntryPoint
 * instance, and the record is tagged with the provider name taken from TvdbSeriesProvider.
 */
using System;
using System.Collections.Generic;
using MediaBrowser.Model.Entities;
using MediaBrowser.Model.Providers;
using MediaBrowser.Model.Dto;

namespace Tvdb
{
    /// <summary>
    /// Gives derived classes the shared provider name and the artwork conversion.
    /// </summary>
    public class BaseImageProvider
    {
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name => TvdbSeriesProvider.ProviderName;

        /// <summary>
        /// Returns an empty list, never null, when artworks is null; otherwise the result keeps the
        /// input order, minus any skipped records.
        /// </summary>
        protected List<RemoteImageInfo> GetImages(List<Artwork> artworks)
        {
            var remoteImages = new List<RemoteImageInfo>();

            if (artworks == null)
            {
                return remoteImages;
            }

            foreach (var image in artworks)
            {
                var info = new RemoteImageInfo();

                // Map the type
                switch (image.type)
                {
                    // Type codes are folded in pairs into one server image type. Any code not
                    // listed, including the explicit cases further down, reaches continue, so that
                    // record is dropped before anything is added.
                    case 1:
                    case 16:
                        info.Type = ImageType.Banner;
                        break;
                    case 2:
                    case 14:
                        info.Type = ImageType.Primary;
                        break;
                    case 3:
                    case 15:
                        info.Type = ImageType.Backdrop;
                        break;
                    case 22:
                    case 24:
                        info.Type = ImageType.Art;
                        break;
                    case 23:
                    case 25:
                        info.Type = ImageType.Logo;
                        break;
                    case 17:
                        continue;
                    case 18:
                        continue;
                    case 19:
                        continue;
                    case 20:
                        continue;
                    case 21:
                        continue;
                    default:
                        continue;
                }

                info.Url = image.image;
                info.ThumbnailUrl = image.thumbnail;
                // Size is set only when both dimensions are positive, so a record with one missing
                // dimension gets neither.
                if (image.height > 0 && image.width > 0)
                {
                    info.Height = image.height;
                    info.Width = image.width;
                }

                // A zero or negative score leaves the rating unset rather than reporting zero
                // likes.
                if (image.score > 0)
                {
                    info.CommunityRating = image.score;
                    info.RatingType = RatingType.Likes;
                }

                info.Language = image.language;
                // Null or empty languages skip conversion and stay as they are; a database code of
                // pt, for example, becomes pt-br.
                if (!string.IsNullOrEmpty(info.Language))
                {
                    info.Language = EntryPoint.Instance.ConvertToServerLanguage(info.Language);
                }

                info.ProviderName = Name;

                remoteImages.Add(info);
            }

            return remoteImages;
        }
    }
}
