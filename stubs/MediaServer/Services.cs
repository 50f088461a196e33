/*
 * Stands in for the media server: the services it hands to plug-ins, each doing the real work
 * over .NET's own classes. Requests for the database's hosts (*.thetvdb.com) go to the API
 * stand-in's address, path and query unchanged, as a hosts file would send them.
 */
using MediaBrowser.Common.Configuration;
using MediaBrowser.Common.Net;
using MediaBrowser.Controller.Configuration;
using MediaBrowser.Controller.Library;
using MediaBrowser.Model.Globalization;
using MediaBrowser.Model.IO;
using MediaBrowser.Model.Logging;
using MediaBrowser.Model.Net;
using MediaBrowser.Model.Serialization;
using Newtonsoft.Json;
using System.Globalization;
using System.Text;
using HttpRequestOptions = MediaBrowser.Common.Net.HttpRequestOptions;

namespace MediaServer
{
    /// <summary>
    /// Only the response body is filled in here; the server's own client also puts the status code,
    /// headers, content type and length into HttpResponseInfo.
    /// </summary>
    public class ServerHttpClient : IHttpClient
    {
        private readonly HttpClient _client = new HttpClient();
        private readonly Uri _apiUrl;

        public ServerHttpClient(string apiUrl)
        {
            _apiUrl = new Uri(apiUrl);
        }

        public Task<HttpResponseInfo> GetResponse(HttpRequestOptions options)
        {
            return SendAsync(options, "GET");
        }

        public async Task<HttpResponseInfo> SendAsync(HttpRequestOptions options, string httpMethod)
        {
            var uri = new Uri(options.Url);
            if (uri.Host.Equals("thetvdb.com", StringComparison.OrdinalIgnoreCase) || uri.Host.EndsWith(".thetvdb.com", StringComparison.OrdinalIgnoreCase))
            {
                uri = new Uri(_apiUrl, uri.PathAndQuery);
            }

            using var request = new HttpRequestMessage(new HttpMethod(httpMethod), uri);
            foreach (var header in options.RequestHeaders)
            {
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            if (!options.RequestContent.IsEmpty)
            {
                request.Content = new StringContent(options.RequestContent.ToString(), Encoding.UTF8, options.RequestContentType);
            }

            var completion = options.BufferContent ? HttpCompletionOption.ResponseContentRead : HttpCompletionOption.ResponseHeadersRead;
            var response = await _client.SendAsync(request, completion, options.CancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                response.Dispose();
                throw new HttpException($"{httpMethod} {uri} gave {(int)response.StatusCode}") { StatusCode = response.StatusCode };
            }

            return new HttpResponseInfo { Content = await response.Content.ReadAsStreamAsync(options.CancellationToken).ConfigureAwait(false) };
        }
    }

    public class NewtonsoftJsonSerializer : IJsonSerializer
    {
        private readonly JsonSerializer _serializer = new JsonSerializer();

        public T DeserializeFromStream<T>(Stream stream)
        {
            using var reader = new JsonTextReader(new StreamReader(stream));
            return _serializer.Deserialize<T>(reader);
        }

        public async Task<T> DeserializeFromStreamAsync<T>(Stream stream)
        {
            var buffer = new MemoryStream();
            await stream.CopyToAsync(buffer).ConfigureAwait(false);
            buffer.Position = 0;
            return DeserializeFromStream<T>(buffer);
        }

        public Task<T> DeserializeFromFileAsync<T>(string file) where T : class
        {
            return DeserializeFromStreamAsync<T>(File.OpenRead(file));
        }

        public void SerializeToFile(object obj, string file)
        {
            using var writer = File.CreateText(file);
            _serializer.Serialize(writer, obj);
        }
    }

    public class FileSystem : IFileSystem
    {
        public FileSystemMetadata GetFileSystemInfo(string path)
        {
            // Only the path and whether it exists are set, unlike the server's own file system,
            // which also fills in whether the path is a directory, its length and its times.
            return new FileSystemMetadata { FullName = path, Exists = File.Exists(path) || Directory.Exists(path) };
        }

        public DateTimeOffset GetLastWriteTimeUtc(FileSystemMetadata info)
        {
            return File.GetLastWriteTimeUtc(info.FullName);
        }

        public string GetDirectoryName(string path)
        {
            return Path.GetDirectoryName(path);
        }

        public void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }
    }

    /// <summary>
    /// Finds a language among .NET's neutral cultures by its name, its two-letter code or either of its three-letter codes.
    /// A language with two ISO 639-2 codes gets both, the bibliographic one first, then .NET's.
    /// </summary>
    public class LocalizationManager : ILocalizationManager
    {
        private static readonly Dictionary<string, string> _bibliographicCodes = new Dictionary<string, string>
        {
            ["deu"] = "ger", ["fra"] = "fre", ["nld"] = "dut", ["zho"] = "chi", ["ces"] = "cze",
            ["ell"] = "gre", ["isl"] = "ice", ["fas"] = "per", ["ron"] = "rum", ["slk"] = "slo",
            ["sqi"] = "alb", ["hye"] = "arm", ["eus"] = "baq", ["mya"] = "bur", ["kat"] = "geo",
            ["mkd"] = "mac", ["mri"] = "mao", ["msa"] = "may", ["bod"] = "tib", ["cym"] = "wel"
        };

        public CultureDto FindLanguageInfo(ReadOnlySpan<char> language)
        {
            var code = language.ToString();
            var culture = CultureInfo.GetCultures(CultureTypes.NeutralCultures).FirstOrDefault(i => i.Name.Length > 0
                && (code.Equals(i.Name, StringComparison.OrdinalIgnoreCase)
                    || code.Equals(i.TwoLetterISOLanguageName, StringComparison.OrdinalIgnoreCase)
                    || code.Equals(i.ThreeLetterISOLanguageName, StringComparison.OrdinalIgnoreCase)
                    || (_bibliographicCodes.TryGetValue(i.ThreeLetterISOLanguageName, out var bibliographicCode)
                        && code.Equals(bibliographicCode, StringComparison.OrdinalIgnoreCase))));

            return culture == null ? null : new CultureDto
            {
                TwoLetterISOLanguageName = culture.TwoLetterISOLanguageName,
                ThreeLetterISOLanguageNames = _bibliographicCodes.TryGetValue(culture.ThreeLetterISOLanguageName, out var bibliographic)
                    ? new[] { bibliographic, culture.ThreeLetterISOLanguageName }
                    : new[] { culture.ThreeLetterISOLanguageName }
            };
        }
    }

    public class ServerConfigurationManager : IServerConfigurationManager, IApplicationPaths
    {
        public ServerConfigurationManager(string cachePath)
        {
            CachePath = cachePath;
        }

        public IApplicationPaths ApplicationPaths => this;

        public string CachePath { get; }
    }

    public class ConsoleLogger : ILogger
    {
        public void Debug(string message, params object[] paramList)
        {
            Console.Error.WriteLine(string.Format(CultureInfo.InvariantCulture, message, paramList));
        }
    }

    /// <summary>
    /// An empty class: the server's real library manager finds, stores and looks up library items,
    /// and none of that is here.
    /// </summary>
    public class LibraryManager : ILibraryManager
    {
    }

    public class ZipClient : IZipClient
    {
    }
}
