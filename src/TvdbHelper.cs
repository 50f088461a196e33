/*
 * Builds absolute TheTVDB image URLs from the relative paths the API returns.
 */
namespace Tvdb
{
    public static class TvdbHelper
    {
        public static readonly string TvdbBaseUrl = "https://www.thetvdb.com/";
        public static readonly string WebsiteBaseUrl = "https://thetvdb.com/";
        private static readonly string BannerPrefix = "banners/";

        public static string GetImageUrl(string subUrl)
        {
            if (subUrl.IndexOf("://", System.StringComparison.OrdinalIgnoreCase) != -1)
            {
                return subUrl;
            }

            subUrl = subUrl.TrimStart('/');
            if (!subUrl.StartsWith(BannerPrefix, System.StringComparison.OrdinalIgnoreCase))
            {
                subUrl = BannerPrefix + subUrl;
            }

            return TvdbBaseUrl + subUrl;
        }
    }
}
