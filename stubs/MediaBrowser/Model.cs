/*
 * Stands in for the media server's plug-in SDK: the model namespaces, with provider ids, image and
 * search result records, and the contracts of the services the server hands to plug-ins.
 */
using MediaBrowser.Model.Entities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace MediaBrowser.Model.Entities
{
    /// <summary>
    /// The server's enum has more providers and fixed numeric values. Here only the names matter,
    /// because ids are keyed by ToString.
    /// </summary>
    public enum MetadataProviders
    {
        Imdb,
        Tmdb,
        Tvdb,
        Tvcom,
        Zap2It
    }

    /// <summary>
    /// The server's ImageType has further kinds, such as Disc and Screenshot.
    /// </summary>
    public enum ImageType
    {
        Primary,
        Art,
        Backdrop,
        Banner,
        Logo,
        Thumb
    }

    public enum PersonType
    {
        Actor,
        Director,
        GuestStar
    }

    public enum SeriesStatus
    {
        Continuing,
        Ended
    }

    public enum SeriesDisplayOrder
    {
        Default,
        Dvd,
        Absolute
    }

    /// <summary>
    /// Provider ids by provider name, compared without case.
    /// </summary>
    public class ProviderIdDictionary : Dictionary<string, string>
    {
        public ProviderIdDictionary()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public ProviderIdDictionary(IDictionary<string, string> other)
            : base(other, StringComparer.OrdinalIgnoreCase)
        {
        }
    }

    public interface IHasProviderIds
    {
        ProviderIdDictionary ProviderIds { get; }
    }

    public static class ProviderIdsExtensions
    {
        public static string GetProviderId(this IHasProviderIds instance, MetadataProviders provider)
        {
            instance.ProviderIds.TryGetValue(provider.ToString(), out var id);
            return id;
        }

        public static bool HasProviderId(this IHasProviderIds instance, MetadataProviders provider)
        {
            return !string.IsNullOrEmpty(instance.GetProviderId(provider));
        }

        /// <summary>
        /// An empty value removes the id.
        /// </summary>
        public static void SetProviderId(this IHasProviderIds instance, MetadataProviders provider, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                instance.ProviderIds.Remove(provider.ToString());
            }
            else
            {
                instance.ProviderIds[provider.ToString()] = value;
            }
        }
    }
}

namespace MediaBrowser.Model.Dto
{
    public enum RatingType
    {
        Score,
        Likes
    }
}

namespace MediaBrowser.Model.Providers
{
    public class RemoteSearchResult : IHasProviderIds
    {
        public string Name { get; set; }
        public string Overview { get; set; }
        public string SearchProviderName { get; set; }
        public string ImageUrl { get; set; }
        public DateTimeOffset? PremiereDate { get; set; }
        public int? ProductionYear { get; set; }
        public int? IndexNumber { get; set; }
        public int? ParentIndexNumber { get; set; }
        public ProviderIdDictionary ProviderIds { get; set; } = new ProviderIdDictionary();
    }

    public class RemoteImageInfo
    {
        public string ProviderName { get; set; }
        public string Url { get; set; }
        public string ThumbnailUrl { get; set; }
        public int? Height { get; set; }
        public int? Width { get; set; }
        public double? CommunityRating { get; set; }
        public MediaBrowser.Model.Dto.RatingType RatingType { get; set; }
        public string Language { get; set; }
        public ImageType Type { get; set; }
    }
}

namespace MediaBrowser.Model.Configuration
{
    public class LibraryOptions
    {
        public string PreferredMetadataLanguage { get; set; }
    }
}

namespace MediaBrowser.Model.IO
{
    public class FileSystemMetadata
    {
        public string FullName { get; set; }
        public bool Exists { get; set; }
    }

    /// <summary>
    /// Only four members exist here; the server's file system interface has many more.
    /// </summary>
    public interface IFileSystem
    {
        FileSystemMetadata GetFileSystemInfo(string path);

        DateTimeOffset GetLastWriteTimeUtc(FileSystemMetadata info);

        string GetDirectoryName(string path);

        void CreateDirectory(string path);
    }

    public interface IZipClient
    {
    }
}

namespace MediaBrowser.Model.Logging
{
    /// <summary>
    /// Only Debug exists in this stub; the server's logger also has levels such as Info and Error.
    /// </summary>
    public interface ILogger
    {
        void Debug(string message, params object[] paramList);
    }
}

namespace MediaBrowser.Model.Net
{
    public class HttpException : Exception
    {
        public HttpException(string message)
            : base(message)
        {
        }

        public HttpStatusCode? StatusCode { get; set; }
    }
}

namespace MediaBrowser.Model.Serialization
{
    public interface IJsonSerializer
    {
        T DeserializeFromStream<T>(Stream stream);

        Task<T> DeserializeFromStreamAsync<T>(Stream stream);

        Task<T> DeserializeFromFileAsync<T>(string file) where T : class;

        void SerializeToFile(object obj, string file);
    }
}

namespace MediaBrowser.Model.Globalization
{
    public class CultureDto
    {
        public string TwoLetterISOLanguageName { get; set; }
        public string[] ThreeLetterISOLanguageNames { get; set; }
    }

    public interface ILocalizationManager
    {
        CultureDto FindLanguageInfo(ReadOnlySpan<char> language);
    }
}

namespace MediaBrowser.Model.Drawing
{
    public enum ImageFormat
    {
        Png
    }
}

namespace MediaBrowser.Model.Extensions
{
    /// <summary>
    /// The plug-in imports this namespace but calls nothing in it; this type only makes the
    /// namespace exist.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}
