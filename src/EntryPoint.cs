/*
 * Acts as the plugin's single shared service. The server constructs it, it stores itself in the
 * static Instance, and it loads the database's language list from an embedded resource. Every API
 * call goes through GetResponse, which first gets a bearer token by logging in once and caching
 * the token in a static field, then sends the request with that token attached; a token the API
 * rejects is dropped, so the next call logs in again. Language codes are
 * converted both ways between server culture codes and database codes, using fixed special cases,
 * the server's localization data and the loaded language list.
 */
using MediaBrowser.Common.Net;
using MediaBrowser.Model.Globalization;
using MediaBrowser.Model.Net;
using MediaBrowser.Model.Serialization;
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Tvdb
{
    public class EntryPoint : MediaBrowser.Controller.Plugins.IServerEntryPoint
    {
        /// <summary>
        /// Set by the constructor, so other classes such as BaseImageProvider can reach the
        /// converters only after the server has created this entry point; a later construction
        /// replaces the instance.
        /// </summary>
        public static EntryPoint Instance { get; private set; }
        public static readonly string ApiKey = "YOUR_TVDB_API_KEY";

        public static readonly string BaseUrl = "https://api4.thetvdb.com/v4";
        /// <summary>
        /// Shared by all instances and filled by EnsureToken on the first request; once set, it is
        /// reused for every later request until the API rejects it.
        /// </summary>
        public static string BearerToken = null;

        public static TimeSpan MetadataRefreshCacheTime = TimeSpan.FromHours(12);

        private readonly IHttpClient httpClient;
        private readonly IJsonSerializer jsonSerializer;
        private readonly ILocalizationManager localizationManager;

        public EntryPoint(IHttpClient httpClient, IJsonSerializer jsonSerializer, ILocalizationManager localizationManager)
        {
            this.httpClient = httpClient;
            this.jsonSerializer = jsonSerializer;
            this.localizationManager = localizationManager;
            Instance = this;

            // Loaded in the constructor so the language list is ready before any conversion call.
            FillLanguages();
        }

        private TvdbLanguageInfo[] TvdbLanguages = Array.Empty<TvdbLanguageInfo>();

        private void FillLanguages()
        {
            var type = GetType();
            // The resource name is built from this class's namespace, giving Tvdb.langs.txt, so
            // the file must be embedded under that namespace.
            var resourcePath = type.Namespace + ".langs.txt";

            using (var stream = type.Assembly.GetManifestResourceStream(resourcePath))
            {
                var languages = jsonSerializer.DeserializeFromStream<LanguagesResponse>(stream);
                // Replaces the empty initial array; before this runs, id lookups find nothing.
                TvdbLanguages = languages.data.ToArray();
            }
        }

        public void Run()
        {

        }

        public void Dispose()
        {

        }

        private class LoginResponse : BaseTvdbResponse
        {
            public LoginResponseData data { get; set; }

        }

        private class LoginResponseData
        {
            public string token { get; set; }
        }

        private async Task<string> EnsureToken(CancellationToken cancellationToken)
        {
            var token = BearerToken;

            // Logs in only when no token is cached, posting the JSON login body and expecting the
            // token under data.
            if (string.IsNullOrEmpty(token))
            {
                using (var response = await httpClient.SendAsync(new HttpRequestOptions()
                {
                    CancellationToken = cancellationToken,
                    Url = BaseUrl + "/login",
                    RequestContentType = "application/json",
                    RequestContent = ("{\"apikey\": \"" + ApiKey + "\"}").AsMemory()
                }, "POST").ConfigureAwait(false))
                {
                    using (var stream = response.Content)
                    {
                        var result = await jsonSerializer.DeserializeFromStreamAsync<LoginResponse>(stream).ConfigureAwait(false);

                        // Checked before data is touched, so a failed login throws and leaves the
                        // cache empty, and the next call tries again.
                        result.ThrowIfNotSuccessful();
                        // Assigns both the cache and the local so that this call returns the new
                        // token.
                        BearerToken = token = result.data.token;
                    }
                }
            }

            return token;
        }

        /// <summary>
        /// The caller's request is changed in place to carry the bearer header, and its
        /// cancellation token also cancels the login. The response is returned undisposed for the
        /// caller to dispose.
        /// </summary>
        public async Task<HttpResponseInfo> GetResponse(HttpRequestOptions request, string method)
        {
            var token = await EnsureToken(request.CancellationToken).ConfigureAwait(false);

            request.RequestHeaders["Authorization"] = "Bearer " + token;

            try
            {
                return await httpClient.SendAsync(request, method).ConfigureAwait(false);
            }
            catch (HttpException ex) when (ex.StatusCode == HttpStatusCode.Unauthorized)
            {
                // The token has expired; unless another call has already replaced it, drop it so
                // that the next call logs in again.
                Interlocked.CompareExchange(ref BearerToken, null, token);
                throw;
            }
        }

        /// <summary>
        /// Case-insensitive linear search of the loaded list by id; returns null when nothing
        /// matches.
        /// </summary>
        private TvdbLanguageInfo GetTvdbLanguageInfo(string language)
        {
            foreach (var languageInfo in TvdbLanguages)
            {
                if (string.Equals(languageInfo.id, language, StringComparison.OrdinalIgnoreCase))
                {
                    return languageInfo;
                }
            }

            return null;
        }

        /// <summary>
        /// Regional codes with a fixed database code are mapped first, before the culture lookup.
        /// Otherwise the server's culture data supplies three-letter codes. With one candidate,
        /// that code is returned directly; with several, the first one present in the loaded list
        /// wins, or else the first candidate. An unrecognized code is returned unchanged. Example:
        /// zh-cn and zh-hk both become zho.
        /// </summary>
        public string ConvertToTvdbLanguage(string language)
        {
            // pt-br maps to pt while plain pt maps to por, so the database's pt and por stand for
            // different server codes.
            if (string.Equals(language, "pt-br", StringComparison.OrdinalIgnoreCase))
            {
                return "pt";
            }
            if (string.Equals(language, "pt", StringComparison.OrdinalIgnoreCase))
            {
                return "por";
            }
            if (string.Equals(language, "zh-hk", StringComparison.OrdinalIgnoreCase))
            {
                return "zho";
            }
            if (string.Equals(language, "zh-tw", StringComparison.OrdinalIgnoreCase))
            {
                return "zhtw";
            }
            if (string.Equals(language, "zh-cn", StringComparison.OrdinalIgnoreCase))
            {
                return "zho";
            }
            if (string.Equals(language, "fr-ca", StringComparison.OrdinalIgnoreCase))
            {
                return "fra";
            }
            var culture = localizationManager.FindLanguageInfo(language.AsSpan());
            if (culture != null)
            {
                var threeLetterNames = culture.ThreeLetterISOLanguageNames;
                if (threeLetterNames.Length == 1)
                {
                    return threeLetterNames[0];
                }

                foreach (var threeLetterName in threeLetterNames)
                {
                    var info = GetTvdbLanguageInfo(threeLetterName);
                    if (info != null)
                    {
                        return info.id;
                    }
                }
                return threeLetterNames[0];
            }

            return language;
        }

        /// <summary>
        /// Reverses the special cases first, then lets the server's culture data reduce any other
        /// code to its two-letter name. The mapping is not one-to-one: zh-cn goes out as zho and
        /// comes back as zh-hk. An unrecognized code is returned as given.
        /// </summary>
        public string ConvertToServerLanguage(string language)
        {
            if (string.Equals(language, "pt", StringComparison.OrdinalIgnoreCase))
            {
                return "pt-br";
            }
            if (string.Equals(language, "por", StringComparison.OrdinalIgnoreCase))
            {
                return "pt";
            }
            if (string.Equals(language, "zhtw", StringComparison.OrdinalIgnoreCase))
            {
                return "zh-tw";
            }
            if (string.Equals(language, "zho", StringComparison.OrdinalIgnoreCase))
            {
                return "zh-hk";
            }
            var culture = localizationManager.FindLanguageInfo(language.AsSpan());
            if (culture != null)
            {
                return culture.TwoLetterISOLanguageName;
            }

            return language;
        }
    }
}
