/*
 * Stands in for the media server and is the program's start: creates the plug-in as the server
 * does, runs the one job its command line names and prints the result as indented JSON.
 */
using MediaBrowser.Common.Plugins;
using MediaBrowser.Controller.Entities;
using MediaBrowser.Controller.Entities.Movies;
using MediaBrowser.Controller.Entities.TV;
using MediaBrowser.Controller.Providers;
using MediaBrowser.Model.Configuration;
using MediaBrowser.Model.Entities;
using MediaServer;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Globalization;

const string usage = @"usage: MediaServer COMMAND [ARGS] [OPTIONS]
  plugin
  languages CODE...
  search series|movie|person|episode
  metadata series|movie|person|episode
  episodes --id Tvdb=N
  images series|season|episode|movie|person
  links series|season|episode|movie|person --id Tvdb=N
  download URL FILE
options: --name S --year N --lang L --country C --id Key=Value (repeatable) --series-id Key=Value
  --season N --episode N --aired yyyy-mm-dd --order Default|Dvd|Absolute
settings: TVDB_API_URL (default http://127.0.0.1:5099), MEDIASERVER_CACHE (default a temp folder)";

var words = new List<string>();
var options = new Dictionary<string, string>();
var ids = new ProviderIdDictionary();
var seriesIds = new ProviderIdDictionary();
try
{
    for (var i = 0; i < args.Length; i++)
    {
        if (!args[i].StartsWith("--"))
        {
            words.Add(args[i]);
            continue;
        }
        var value = args[++i];
        if (args[i - 1] == "--id" || args[i - 1] == "--series-id")
        {
            var pair = value.Split('=', 2);
            (args[i - 1] == "--id" ? ids : seriesIds)[pair[0]] = pair[1];
        }
        else
        {
            options[args[i - 1].Substring(2)] = value;
        }
    }
    var command = words[0];

    string Option(string name) => options.GetValueOrDefault(name);
    int? Number(string name) => Option(name) == null ? null : int.Parse(Option(name), CultureInfo.InvariantCulture);
    DateTimeOffset? aired = Option("aired") == null ? null : DateTimeOffset.Parse(Option("aired"), CultureInfo.InvariantCulture);
    var order = Enum.Parse<SeriesDisplayOrder>(Option("order") ?? "Default", true);

    var server = new Server(new ServerHttpClient(Environment.GetEnvironmentVariable("TVDB_API_URL") ?? "http://127.0.0.1:5099"),
        Environment.GetEnvironmentVariable("MEDIASERVER_CACHE") ?? Path.Combine(Path.GetTempPath(), "mediaserver-cache"));
    var directoryService = new DirectoryService(server.FileSystem);

    T Lookup<T>() where T : ItemLookupInfo, new() => new T
    {
        Name = Option("name"),
        Year = Number("year"),
        MetadataLanguage = Option("lang"),
        MetadataCountryCode = Option("country"),
        ProviderIds = ids,
        ParentIndexNumber = Number("season"),
        IndexNumber = Number("episode"),
        PremiereDate = aired
    };

    async Task<object> Provide<TItem, TLookup>(TLookup info) where TItem : BaseItem where TLookup : ItemLookupInfo
    {
        var provider = server.Part<IRemoteMetadataProviderWithOptions<TItem, TLookup>>();
        if (command == "search")
        {
            return await provider.GetSearchResults(info, CancellationToken.None);
        }
        var result = await provider.GetMetadata(new RemoteMetadataFetchOptions<TLookup> { SearchInfo = info, DirectoryService = directoryService }, CancellationToken.None);
        return new { result.HasMetadata, result.Item, result.People };
    }

    BaseItem Item(string kind)
    {
        var series = new Series { ProviderIds = seriesIds, DisplayOrder = order };
        BaseItem item = kind switch
        {
            "series" => series,
            "season" => new Season { Series = series, IndexNumber = Number("season") },
            "episode" => new Episode { Series = series, ParentIndexNumber = Number("season"), IndexNumber = Number("episode"), PremiereDate = aired },
            "movie" => new Movie(),
            "person" => new Person(),
            _ => throw new ArgumentException(kind)
        };
        item.ProviderIds = ids;
        item.PreferredMetadataLanguage = Option("lang");
        return item;
    }

    object output;
    switch (command)
    {
        case "plugin":
            var plugin = server.Part<BasePlugin>();
            using (var thumb = ((IHasThumbImage)plugin).GetThumbImage())
            {
                output = new { plugin.Id, plugin.Name, plugin.Description, ThumbImageFormat = ((IHasThumbImage)plugin).ThumbImageFormat, ThumbBytes = thumb.Length };
            }
            break;
        case "languages":
            var entryPoint = server.Part<Tvdb.EntryPoint>();
            output = words.Skip(1).Select(code =>
            {
                var tvdb = entryPoint.ConvertToTvdbLanguage(code);
                return new { code, tvdb, server = entryPoint.ConvertToServerLanguage(tvdb) };
            }).ToList();
            break;
        case "search":
        case "metadata":
            var seriesInfo = Lookup<SeriesInfo>();
            seriesInfo.EpisodeAirDate = aired;
            seriesInfo.DisplayOrder = order;
            var episodeInfo = Lookup<EpisodeInfo>();
            episodeInfo.SeriesProviderIds = seriesIds;
            episodeInfo.SeriesDisplayOrder = order;
            output = words[1] switch
            {
                "series" => await Provide<Series, SeriesInfo>(seriesInfo),
                "movie" => await Provide<Movie, MovieInfo>(Lookup<MovieInfo>()),
                "person" => await Provide<Person, PersonLookupInfo>(Lookup<PersonLookupInfo>()),
                "episode" => await Provide<Episode, EpisodeInfo>(episodeInfo),
                _ => throw new ArgumentException(words[1])
            };
            break;
        case "episodes":
            var info = Lookup<SeriesInfo>();
            info.DisplayOrder = order;
            output = await server.Part<ISeriesMetadataProvider>().GetAllEpisodes(info, CancellationToken.None);
            break;
        case "images":
            var imageItem = Item(words[1]);
            var images = new List<object>();
            foreach (var provider in server.Parts<IRemoteImageProviderWithOptions>().Where(p => p.Supports(imageItem)))
            {
                images.AddRange(await provider.GetImages(new RemoteImageFetchOptions
                {
                    Item = imageItem,
                    LibraryOptions = new LibraryOptions { PreferredMetadataLanguage = Option("lang") },
                    DirectoryService = directoryService
                }, CancellationToken.None));
            }
            output = images;
            break;
        case "links":
            var linkItem = Item(words[1]);
            output = server.Parts<IExternalId>().Where(i => i.Supports(linkItem)).Select(i => new
            {
                i.Name,
                i.Key,
                Url = i.UrlFormatString == null ? null : string.Format(CultureInfo.InvariantCulture, i.UrlFormatString, linkItem.ProviderIds.GetValueOrDefault(i.Key))
            }).ToList();
            break;
        case "download":
            using (var response = await server.Parts<IRemoteImageProviderWithOptions>().First().GetImageResponse(words[1], CancellationToken.None))
            using (var file = File.Create(words[2]))
            {
                await response.Content.CopyToAsync(file);
                output = new { File = words[2], Bytes = file.Length };
            }
            break;
        default:
            throw new ArgumentException(command);
    }

    Console.WriteLine(JsonConvert.SerializeObject(output, Formatting.Indented, new StringEnumConverter()));
    return 0;
}
catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException || e is FormatException)
{
    Console.Error.WriteLine(e.Message);
    Console.Error.WriteLine(usage);
    return 2;
}
