/*
 * Stands in for the media server's plug-in SDK: the controller namespaces, with the library items,
 * the lookup records, the provider contracts and the services the server hands to plug-ins.
 */
using MediaBrowser.Common.Configuration;
using MediaBrowser.Common.Net;
using MediaBrowser.Controller.Entities;
using MediaBrowser.Controller.Entities.TV;
using MediaBrowser.Controller.Providers;
using MediaBrowser.Model.Configuration;
using MediaBrowser.Model.Entities;
using MediaBrowser.Model.IO;
using MediaBrowser.Model.Providers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MediaBrowser.Controller.Plugins
{
    public interface IServerEntryPoint : IDisposable
    {
        void Run();
    }
}

namespace MediaBrowser.Controller.Configuration
{
    public interface IServerConfigurationManager
    {
        /// <summary>
        /// Only ApplicationPaths exists in this stub; the server's configuration manager also
        /// exposes the configuration and more.
        /// </summary>
        IApplicationPaths ApplicationPaths { get; }
    }
}

namespace MediaBrowser.Controller.Library
{
    /// <summary>
    /// Empty in this stub; the server's library manager has many members.
    /// </summary>
    public interface ILibraryManager
    {
    }
}

namespace MediaBrowser.Controller.Entities
{
    public interface IHasLookupInfo<TLookupInfoType>
        where TLookupInfoType : ItemLookupInfo, new()
    {
    }

    /// <summary>
    /// Concrete here with plain properties; the server's BaseItem is abstract and has far more
    /// members.
    /// </summary>
    public class BaseItem : IHasProviderIds
    {
        public string Name { get; set; }
        public string Overview { get; set; }
        public string OfficialRating { get; set; }
        public DateTimeOffset? PremiereDate { get; set; }
        public DateTimeOffset? EndDate { get; set; }
        public int? ProductionYear { get; set; }
        public long? RunTimeTicks { get; set; }
        public int? IndexNumber { get; set; }
        public int? ParentIndexNumber { get; set; }
        public string[] Genres { get; set; } = Array.Empty<string>();
        public string[] Studios { get; set; } = Array.Empty<string>();
        public string[] ProductionLocations { get; set; } = Array.Empty<string>();
        public string[] RemoteTrailers { get; set; } = Array.Empty<string>();
        public string PreferredMetadataLanguage { get; set; }
        public ProviderIdDictionary ProviderIds { get; set; } = new ProviderIdDictionary();

        public void SetGenres(IEnumerable<string> genres)
        {
            Genres = genres.ToArray();
        }

        public void SetStudios(IEnumerable<string> studios)
        {
            Studios = studios.ToArray();
        }

        /// <summary>
        /// The item's own preferred language, else the library's.
        /// </summary>
        public string GetPreferredImageLanguage(LibraryOptions libraryOptions)
        {
            return PreferredMetadataLanguage ?? libraryOptions?.PreferredMetadataLanguage;
        }
    }

    public class Person : BaseItem
    {
    }

    public class PersonInfo : IHasProviderIds
    {
        public string Name { get; set; }
        public string Role { get; set; }
        public PersonType Type { get; set; }
        public string ImageUrl { get; set; }
        public ProviderIdDictionary ProviderIds { get; set; } = new ProviderIdDictionary();
    }
}

namespace MediaBrowser.Controller.Entities.Movies
{
    public class Movie : BaseItem, IHasLookupInfo<MovieInfo>
    {
    }
}

namespace MediaBrowser.Controller.Entities.TV
{
    public class Series : BaseItem, IHasLookupInfo<SeriesInfo>
    {
        public SeriesStatus? Status { get; set; }
        public SeriesDisplayOrder DisplayOrder { get; set; }
    }

    public class Season : BaseItem
    {
        public Series Series { get; set; }
    }

    public class Episode : BaseItem, IHasLookupInfo<EpisodeInfo>
    {
        public Series Series { get; set; }

        public EpisodeInfo GetLookupInfo(LibraryOptions libraryOptions)
        {
            return new EpisodeInfo
            {
                Name = Name,
                MetadataLanguage = PreferredMetadataLanguage ?? libraryOptions?.PreferredMetadataLanguage,
                ProviderIds = new ProviderIdDictionary(ProviderIds),
                IndexNumber = IndexNumber,
                ParentIndexNumber = ParentIndexNumber,
                PremiereDate = PremiereDate,
                SeriesProviderIds = new ProviderIdDictionary(Series?.ProviderIds ?? new ProviderIdDictionary()),
                SeriesDisplayOrder = Series?.DisplayOrder ?? SeriesDisplayOrder.Default
            };
        }
    }
}

namespace MediaBrowser.Controller.Providers
{
    public class ItemLookupInfo : IHasProviderIds
    {
        public string Name { get; set; }
        public string MetadataLanguage { get; set; }
        public string MetadataCountryCode { get; set; }
        public int? Year { get; set; }
        public int? IndexNumber { get; set; }
        public int? ParentIndexNumber { get; set; }
        public DateTimeOffset? PremiereDate { get; set; }
        public ProviderIdDictionary ProviderIds { get; set; } = new ProviderIdDictionary();
    }

    public class SeriesInfo : ItemLookupInfo
    {
        public DateTimeOffset? EpisodeAirDate { get; set; }
        public SeriesDisplayOrder DisplayOrder { get; set; }
    }

    public class EpisodeInfo : ItemLookupInfo
    {
        public ProviderIdDictionary SeriesProviderIds { get; set; } = new ProviderIdDictionary();
        public SeriesDisplayOrder SeriesDisplayOrder { get; set; }
    }

    public class MovieInfo : ItemLookupInfo
    {
    }

    public class PersonLookupInfo : ItemLookupInfo
    {
    }

    public class MetadataResult<T>
        where T : BaseItem
    {
        public T Item { get; set; }
        public bool HasMetadata { get; set; }
        public bool QueriedById { get; set; }
        public List<PersonInfo> People { get; set; } = new List<PersonInfo>();

        public void ResetPeople()
        {
            People = new List<PersonInfo>();
        }

        public void AddPerson(PersonInfo person)
        {
            People.Add(person);
        }

        public RemoteSearchResult ToRemoteSearchResult(string providerName)
        {
            return new RemoteSearchResult
            {
                Name = Item.Name,
                Overview = Item.Overview,
                SearchProviderName = providerName,
                PremiereDate = Item.PremiereDate,
                ProductionYear = Item.ProductionYear,
                IndexNumber = Item.IndexNumber,
                ParentIndexNumber = Item.ParentIndexNumber,
                ProviderIds = new ProviderIdDictionary(Item.ProviderIds)
            };
        }
    }

    public interface IDirectoryService
    {
        bool TryGetFromCache<T>(string key, out T value);

        void AddOrUpdateCache<T>(string key, T value);
    }

    /// <summary>
    /// Caches objects by key for its own lifetime, one refresh of the server.
    /// </summary>
    public class DirectoryService : IDirectoryService
    {
        private readonly Dictionary<string, object> _cache = new Dictionary<string, object>(StringComparer.Ordinal);

        /// <summary>
        /// This stub ignores the file system argument, which the server's DirectoryService keeps
        /// for its file lookups.
        /// </summary>
        public DirectoryService(IFileSystem fileSystem)
        {
        }

        public bool TryGetFromCache<T>(string key, out T value)
        {
            if (_cache.TryGetValue(key, out var cached) && cached is T typed)
            {
                value = typed;
                return true;
            }

            value = default(T);
            return false;
        }

        public void AddOrUpdateCache<T>(string key, T value)
        {
            _cache[key] = value;
        }
    }

    public class RemoteMetadataFetchOptions<TLookupInfoType>
    {
        public TLookupInfoType SearchInfo { get; set; }
        public IDirectoryService DirectoryService { get; set; }
    }

    public class RemoteImageFetchOptions
    {
        public BaseItem Item { get; set; }
        public LibraryOptions LibraryOptions { get; set; }
        public IDirectoryService DirectoryService { get; set; }
    }

    public interface IHasOrder
    {
        int Order { get; }
    }

    public interface IExternalId
    {
        string Name { get; }
        string Key { get; }
        string UrlFormatString { get; }

        bool Supports(IHasProviderIds item);
    }

    public interface IRemoteImageProviderWithOptions
    {
        string Name { get; }

        bool Supports(BaseItem item);

        IEnumerable<ImageType> GetSupportedImages(BaseItem item);

        Task<IEnumerable<RemoteImageInfo>> GetImages(RemoteImageFetchOptions options, CancellationToken cancellationToken);

        Task<HttpResponseInfo> GetImageResponse(string url, CancellationToken cancellationToken);
    }

    public interface IRemoteMetadataProviderWithOptions<TItemType, TLookupInfoType>
        where TItemType : BaseItem
        where TLookupInfoType : ItemLookupInfo
    {
        string Name { get; }

        Task<IEnumerable<RemoteSearchResult>> GetSearchResults(TLookupInfoType searchInfo, CancellationToken cancellationToken);

        Task<MetadataResult<TItemType>> GetMetadata(RemoteMetadataFetchOptions<TLookupInfoType> options, CancellationToken cancellationToken);

        Task<HttpResponseInfo> GetImageResponse(string url, CancellationToken cancellationToken);
    }

    public interface ISeriesMetadataProvider : IRemoteMetadataProviderWithOptions<Series, SeriesInfo>
    {
        Task<RemoteSearchResult[]> GetAllEpisodes(SeriesInfo seriesInfo, CancellationToken cancellationToken);
    }
}
