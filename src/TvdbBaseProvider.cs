/*
 * Shared search and mapping logic for the series and episode providers, plus string extensions
 * that accept a StringComparison. FindItem tries the item's IMDb id, then its TMDb id, then its
 * Zap2It id, then its name, then a cleaned-up name, and stops at the first step that returns any
 * matches. It then passes that list to the overridable FilterSearchResults. Each search step
 * builds a /search URL on EntryPoint.BaseUrl, streams the reply into a SearchResponseRoot and maps
 * each datum through ToRemoteSearchResult. GetRemoteTrailers and GetPersonInfos turn trailer and
 * character lists into plain values for subclasses.
 */
using MediaBrowser.Common.Net;
using MediaBrowser.Controller.Entities;
using MediaBrowser.Controller.Entities.TV;
using MediaBrowser.Controller.Providers;
using MediaBrowser.Model.Entities;
using MediaBrowser.Model.Providers;
using MediaBrowser.Model.Serialization;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Tvdb
{
    /// <summary>
    /// These are extension methods, so a string instance method with the same signature, where the
    /// framework has one, is chosen over them.
    /// </summary>
    public static class StringCompatibility
    {
        public static bool Contains(this string val, char srch, StringComparison stringComparison)
        {
            return val.Contains(srch); // this actually ignores the comparison but it's good enough
        }

        public static bool Contains(this string val, string srch, StringComparison stringComparison)
        {
            return val.IndexOf(srch, stringComparison) != -1;
        }

        /// <summary>
        /// This is true only when the first character matches. An empty string gives -1 and so
        /// returns false.
        /// </summary>
        public static bool StartsWith(this string val, char srch)
        {
            return val.IndexOf(srch) == 0;
        }

        public static int IndexOf(this string val, char srch, StringComparison stringComparison)
        {
            return val.IndexOf(srch); // this actually ignores the comparison but it's good enough
        }

        /// <summary>
        /// Matches never overlap, because each search resumes just past the previous match. For
        /// example, "EP123" with "ep", "SH" and OrdinalIgnoreCase finds index 0 and appends "SH",
        /// then finds no more and appends "123", giving "SH123".
        /// </summary>
        public static string Replace(this string str, string oldValue, string newValue, StringComparison comparison)
        {
            var sb = new System.Text.StringBuilder();

            int previousIndex = 0;
            int index = str.IndexOf(oldValue, comparison);

            while (index != -1)
            {
                sb.Append(str.Substring(previousIndex, index - previousIndex));
                sb.Append(newValue);
                index += oldValue.Length;

                previousIndex = index;
                index = str.IndexOf(oldValue, index, comparison);
            }
            sb.Append(str.Substring(previousIndex));

            return sb.ToString();
        }
    }

    public abstract class TvdbBaseProvider<TItemType, TLookupInfoType>
        where TItemType : BaseItem, IHasLookupInfo<TLookupInfoType>
        where TLookupInfoType : ItemLookupInfo, new()
    {
        /// <summary>
        /// Assigned once by the constructor and used to deserialize every search reply.
        /// </summary>
        protected IJsonSerializer JsonSerializer { get; private set; }
        protected TvdbBaseProvider(IJsonSerializer jsonSerializer)
        {
            JsonSerializer = jsonSerializer;
        }

        public string Name => Plugin.StaticName;

        protected async Task<IEnumerable<RemoteSearchResult>> FindItem(TLookupInfoType searchInfo, string searchType, IDirectoryService directoryService, CancellationToken cancellationToken)
        {
            // The lookup steps below each run only while the list is still empty, so the first
            // step with results decides the outcome.
            var name = searchInfo.Name;
            var language = searchInfo.MetadataLanguage;
            var year = searchInfo.Year;
            var providerIds = searchInfo.ProviderIds;

            var list = new List<RemoteSearchResult>();

            if (list.Count == 0)
            {
                if (providerIds.TryGetValue(MetadataProviders.Imdb.ToString(), out var providerId))
                {
                    // The IMDb id goes through the generic remote-id search, just as the TMDb id
                    // does below.
                    list = await FindItemByRemoteId(searchType, providerId, language, cancellationToken).ConfigureAwait(false);
                }
            }

            if (list.Count == 0)
            {
                if (providerIds.TryGetValue(MetadataProviders.Tmdb.ToString(), out var providerId))
                {
                    list = await FindItemByRemoteId(searchType, providerId, language, cancellationToken).ConfigureAwait(false);
                }
            }

            if (list.Count == 0)
            {
                if (providerIds.TryGetValue(MetadataProviders.Zap2It.ToString(), out var providerId))
                {
                    list = await FindItemInternalByZap2ItId(searchType, providerId, language, cancellationToken).ConfigureAwait(false);
                }
            }


            // This is set whenever a name search runs, even if it finds nothing, and
            // FilterSearchResults receives it.
            var foundByName = false;

            if (list.Count == 0 && !string.IsNullOrEmpty(name))
            {
                foundByName = true;
                list = await FindItemInternal(searchType, name, language, year, cancellationToken).ConfigureAwait(false);
            }

            // The fallback blanks common punctuation and cuts everything from the first "(". For
            // example, "Doctor Who (2005)" becomes "Doctor Who ", which trims to "Doctor Who". The
            // year still travels separately as the year parameter.
            if (list.Count == 0 && !string.IsNullOrEmpty(name))
            {
                foundByName = true;
                var nameWithoutChars = name;
                nameWithoutChars = nameWithoutChars.Replace(',', ' ');
                nameWithoutChars = nameWithoutChars.Replace('.', ' ');
                nameWithoutChars = nameWithoutChars.Replace('_', ' ');
                nameWithoutChars = nameWithoutChars.Replace('-', ' ');
                nameWithoutChars = nameWithoutChars.Replace('!', ' ');
                nameWithoutChars = nameWithoutChars.Replace('?', ' ');

                var index = nameWithoutChars.IndexOf('(');
                if (index != -1)
                {
                    nameWithoutChars = nameWithoutChars.Substring(0, index);
                }

                nameWithoutChars = nameWithoutChars.Trim();

                // If cleaning changed nothing apart from letter case, the same query is not sent
                // again and the list stays empty.
                if (!string.Equals(nameWithoutChars, name, StringComparison.OrdinalIgnoreCase))
                {
                    list = await FindItemInternal(searchType, nameWithoutChars, language, year, cancellationToken).ConfigureAwait(false);
                }
            }

            return await FilterSearchResults(list, searchInfo, language, foundByName, directoryService, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Hook for subclasses. The base version returns the list unchanged.
        /// </summary>
        protected virtual Task<List<RemoteSearchResult>> FilterSearchResults(List<RemoteSearchResult> results, TLookupInfoType searchInfo, string language, bool foundByName, IDirectoryService directoryService, CancellationToken cancellationToken)
        {
            return Task.FromResult(results);
        }

        private async Task<List<RemoteSearchResult>> FindItemInternal(string searchType, string name, string language, int? year, CancellationToken cancellationToken)
        {
            var url = $"{EntryPoint.BaseUrl}/search?type={searchType}";
            // Only the name is URL-encoded. The year is formatted with the invariant culture so
            // that no culture-specific digits get into the query.
            url += "&q=" + WebUtility.UrlEncode(name);
            if (year.HasValue)
            {
                url += "&year=" + year.Value.ToString(CultureInfo.InvariantCulture);
            }

            // BufferContent is false, so the body is read as a stream. Both using blocks dispose
            // the response and the stream once mapping is done.
            using (var response = await EntryPoint.Instance.GetResponse(
                new HttpRequestOptions
                {
                    Url = url,
                    CancellationToken = cancellationToken,
                    BufferContent = false
                },
                 "GET").ConfigureAwait(false))
            using (var stream = response.Content)
            {
                var searchResults = await JsonSerializer.DeserializeFromStreamAsync<SearchResponseRoot>(stream).ConfigureAwait(false);

                // The status is checked before data is read, so a failed reply never reaches the
                // mapping step.
                searchResults.ThrowIfNotSuccessful();

                // The language is converted once per reply and shared by every mapped result.
                var tvdbLanguage = EntryPoint.Instance.ConvertToTvdbLanguage(language);

                return searchResults.data.Select(i => ToRemoteSearchResult(i, tvdbLanguage)).ToList();
            }
        }

        protected async Task<List<RemoteSearchResult>> FindItemInternalByZap2ItId(string searchType, string zap2ItId, string language, CancellationToken cancellationToken)
        {
            // The id is tried as given first. Only an empty result leads to a retry with the
            // swapped prefix.
            var results = await FindItemByRemoteId(searchType, zap2ItId, language, cancellationToken).ConfigureAwait(false);
            if (results.Count > 0)
            {
                return results;
            }

            // An id starting with EP is retried with SH, and one starting with SH is retried with
            // EP. For example, "EP01234567" becomes "SH01234567". This uses the four-argument
            // Replace above, which replaces every case-insensitive match. Ids with neither prefix
            // return the empty first result.
            if (zap2ItId.StartsWith("EP", StringComparison.OrdinalIgnoreCase))
            {
                zap2ItId = zap2ItId.Replace("EP", "SH", StringComparison.OrdinalIgnoreCase);
                return await FindItemByRemoteId(searchType, zap2ItId, language, cancellationToken).ConfigureAwait(false);
            }
            if (zap2ItId.StartsWith("SH", StringComparison.OrdinalIgnoreCase))
            {
                zap2ItId = zap2ItId.Replace("SH", "EP", StringComparison.OrdinalIgnoreCase);
                return await FindItemByRemoteId(searchType, zap2ItId, language, cancellationToken).ConfigureAwait(false);
            }

            return results;
        }

        protected async Task<List<RemoteSearchResult>> FindItemByRemoteId(string searchType, string remoteId, string language, CancellationToken cancellationToken)
        {
            var url = $"{EntryPoint.BaseUrl}/search?type={searchType}";
            // The same id is sent both as the free-text query and as the remote_id filter.
            url += "&q=" + remoteId;
            url += "&remote_id=" + remoteId;

            using (var response = await EntryPoint.Instance.GetResponse(
                new HttpRequestOptions
                {
                    Url = url,
                    CancellationToken = cancellationToken,
                    BufferContent = false
                },
                 "GET").ConfigureAwait(false))
            using (var stream = response.Content)
            {
                var results = await JsonSerializer.DeserializeFromStreamAsync<SearchResponseRoot>(stream).ConfigureAwait(false);

                results.ThrowIfNotSuccessful();

                var tvdbLanguage = EntryPoint.Instance.ConvertToTvdbLanguage(language);

                return results.data.Select(i => ToRemoteSearchResult(i, tvdbLanguage)).ToList();
            }
        }

        protected RemoteSearchResult ToRemoteSearchResult(SearchResponseDatum data, string tvdbLanguage)
        {
            var result = new RemoteSearchResult();

            // The translation for the converted language wins. The untranslated name and overview
            // are used only when GetValue gives null.
            result.Name = data.translations.GetValue(tvdbLanguage) ?? data.name;
            result.Overview = data.overviews.GetValue(tvdbLanguage) ?? data.overview;
            result.SearchProviderName = Name;

            if (DateTimeOffset.TryParse(data.first_air_time, out var firstAirTimeValue))
            {
                result.PremiereDate = firstAirTimeValue;
                result.ProductionYear = firstAirTimeValue.Year;
            }

            // year, when it parses, overwrites the year taken from first_air_time. For example,
            // first_air_time "2005-03-24" with year "2004" keeps the 2005 premiere date but sets
            // ProductionYear to 2004.
            if (int.TryParse(data.year, NumberStyles.Any, CultureInfo.InvariantCulture, out var yearValue))
            {
                result.ProductionYear = yearValue;
            }

            result.ImageUrl = data.image_url;
            result.SetProviderId(MetadataProviders.Tvdb, data.tvdb_id);

            // Each remote id is written by key, so a later entry with the same key replaces an
            // earlier one, including the Tvdb id set just above.
            foreach (var providerResult in data.remote_ids)
            {
                var key = providerResult.GetProviderId();
                result.ProviderIds[key.Key] = key.Value;
            }

            return result;
        }

        /// <summary>
        /// Trailers in the requested language are preferred. If there are none, English ("eng")
        /// trailers are used, and failing that every trailer. A null list gives an empty array.
        /// </summary>
        protected string[] GetRemoteTrailers(List<TvdbTrailer> trailers, string language)
        {
            if (trailers == null)
            {
                return Array.Empty<string>();
            }

            var matchingTrailers = trailers
                .Where(i => string.Equals(i.language, language, StringComparison.OrdinalIgnoreCase))
                .ToList();

            if (matchingTrailers.Count == 0)
            {
                matchingTrailers = trailers
                    .Where(i => string.Equals(i.language, "eng", StringComparison.OrdinalIgnoreCase))
                    .ToList();
            }

            if (matchingTrailers.Count == 0)
            {
                matchingTrailers = trailers;
            }

            return matchingTrailers.Select(i => i.url).ToArray();
        }

        /// <summary>
        /// With an episodeId, only characters tied to that episode are kept. Without one, only
        /// characters whose episodeId is null are kept.
        /// </summary>
        public static List<PersonInfo> GetPersonInfos(List<Character> characters, int? episodeId = null)
        {
            var people = new List<PersonInfo>();

            // The copy preserves the input positions, so characters with equal sort values keep
            // their original order. For example, sort values 2, 1, 1 for A, B, C give B, C, A.
            var sortOrder = characters.ToList();
            characters = characters.OrderBy(i => i.sort).ThenBy(sortOrder.IndexOf).ToList();

            foreach (var person in characters)
            {
                if (string.IsNullOrEmpty(person.personName))
                {
                    continue;
                }

                if (episodeId.HasValue)
                {
                    if (episodeId.Value != person.episodeId)
                    {
                        continue;
                    }
                }
                else if (person.episodeId != null)
                {
                    continue;
                }

                var personInfo = new PersonInfo();

                // Only actor, director and guest star types, in any letter case, are turned into
                // people. Every other type is skipped.
                if (string.Equals(person.peopleType, "actor", StringComparison.OrdinalIgnoreCase))
                {
                    personInfo.Type = PersonType.Actor;
                }
                else if (string.Equals(person.peopleType, "director", StringComparison.OrdinalIgnoreCase))
                {
                    personInfo.Type = PersonType.Director;
                }
                else if (string.Equals(person.peopleType, "guest star", StringComparison.OrdinalIgnoreCase))
                {
                    personInfo.Type = PersonType.GuestStar;
                }
                else
                {
                    continue;
                }

                personInfo.Name = person.personName;
                personInfo.Role = person.name;
                personInfo.SetProviderId(MetadataProviders.Tvdb, person.peopleId.ToString(CultureInfo.InvariantCulture));

                // The person's own image is preferred over the character image.
                personInfo.ImageUrl = person.personImgURL ?? person.image;

                people.Add(personInfo);
            }

            return people;
        }
    }
}
