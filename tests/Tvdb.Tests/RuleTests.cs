/*
 * The rules the jobs rest on: translation fallbacks, remote id names, people, trailers, artwork
 * mapping, image URLs, response status, episode matching and content ratings.
 */
using MediaBrowser.Controller.Entities.Movies;
using MediaBrowser.Controller.Entities.TV;
using MediaBrowser.Controller.Providers;
using MediaBrowser.Model.Entities;
using static Tvdb.Tests.Harness;

namespace Tvdb.Tests
{
    /// <summary>
    /// Most tests here call model and helper types directly; those that need fixture data go
    /// through NewServer.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Entries as "language:text", a star after the language marking the primary one.
        /// </summary>
        [Theory]
        [InlineData("eng:English,deu:Deutsch", "deu", "Deutsch")]
        [InlineData("eng:English,deu:Deutsch", "fra", "English")]
        [InlineData("eng:English,deu:", "deu", "English")]
        [InlineData("kor:Hanguk,jpn*:Nihon", "fra", "Nihon")]
        [InlineData("kor:Hanguk,jpn:Nihon", "fra", "Hanguk")]
        [InlineData("deu:", "deu", null)]
        public void TranslationsFallBackToEnglishThenPrimaryThenFirst(string entries, string language, string expected)
        {
            // Each entry is split on ':'. A trailing '*' on the language sets IsPrimary and is
            // trimmed off. The same text serves as name and overview, so both lookups share one
            // expected value. Traced: "eng:English,deu:" asked for deu skips the empty German text
            // and returns English; "kor:Hanguk,jpn*:Nihon" asked for fra has neither fra nor eng,
            // so the primary jpn wins; without the star the first entry wins; a lone empty "deu:"
            // gives null.
            var list = entries.Split(',').Select(i => i.Split(':')).Select(i => new NameTranslation
            {
                language = i[0].TrimEnd('*'),
                IsPrimary = i[0].EndsWith("*"),
                name = i[1],
                overview = i[1]
            }).ToList();
            var translations = new Translations { nameTranslations = list, overviewTranslations = list };

            // The null-conditional returns null when no translation is chosen.
            Assert.Equal(expected, translations.GetNameTranslation(language)?.name);
            Assert.Equal(expected, translations.GetOverviewTranslation(language)?.overview);
        }

        [Theory]
        [InlineData("deu=Hallo,eng=Hello", "DEU", "Hallo")]
        [InlineData("deu=Hallo,eng=Hello", "fra", "Hello")]
        [InlineData("deu=,eng=Hello", "deu", "Hello")]
        [InlineData("deu=Hallo", "fra", null)]
        [InlineData("deu=Hallo,eng=Hello", null, null)]
        public void LocalizedStringsFallBackToEnglish(string values, string language, string expected)
        {
            var set = new LocalizedStringSet();
            foreach (var pair in values.Split(',').Select(i => i.Split('=')))
            {
                // The indexer stores each language key with its text.
                set[pair[0]] = pair[1];
            }

            // Traced: "DEU" finds "deu", so keys match without regard to case. An empty German
            // value falls back to English. With no English entry the result is null, and a null
            // language gives null even when English exists.
            Assert.Equal(expected, set.GetValue(language));
        }

        [Theory]
        [InlineData("TheMovieDB.com", "Tmdb")]
        [InlineData("tv.com", "Tvcom")]
        [InlineData("TMS (Zap2It)", "Zap2It")]
        [InlineData("tms", "Zap2It")]
        [InlineData("IMDB", "IMDB")]
        public void RemoteIdsTakeTheServersProviderNames(string sourceName, string key)
        {
            // Known source names map to the server's provider keys, for example "tms" and "TMS
            // (Zap2It)" both to Zap2It. An unknown one such as "IMDB" is kept as given. The id
            // passes through unchanged.
            var pair = new RemoteId { id = "x1", sourceName = sourceName }.GetProviderId();

            Assert.Equal((key, "x1"), (pair.Key, pair.Value));
        }

        [Fact]
        public void PeopleAreSortedAndFilteredByEpisode()
        {
            var characters = new List<Character>
            {
                new Character { personName = "A", peopleType = "Actor", sort = 2, image = "a.jpg" },
                new Character { personName = "B", peopleType = "Actor", sort = 1, personImgURL = "b.jpg", image = "role.jpg" },
                new Character { personName = "C", peopleType = "Director", sort = 1 },
                new Character { personName = "D", peopleType = "Guest Star", episodeId = 5 },
                new Character { personName = "E", peopleType = "Writer" },
                new Character { personName = "", peopleType = "Actor" },
                new Character { personName = "G", peopleType = "Actor", episodeId = 6 }
            };

            // Without an episode id the result is B, C, A: ordered by sort, with B before C at
            // equal sort 1. The writer, the blank name, and both people tied to an episode are
            // dropped.
            var series = TvdbBaseProvider<Series, SeriesInfo>.GetPersonInfos(characters);
            // With episode 5, only the guest star tied to that episode remains, and "Guest Star"
            // becomes PersonType.GuestStar.
            var episode = TvdbBaseProvider<Series, SeriesInfo>.GetPersonInfos(characters, 5);

            // B's image is personImgURL, not its role image; A has only image, so that is used; C
            // has neither and shows nothing.
            Assert.Equal(new[] { "B Actor b.jpg", "C Director ", "A Actor a.jpg" }, series.Select(i => $"{i.Name} {i.Type} {i.ImageUrl}"));
            Assert.Equal(new[] { "D GuestStar" }, episode.Select(i => $"{i.Name} {i.Type}"));
        }

        [Theory]
        [InlineData("201", "de", "https://trailers.example.com/201-deu.mp4")]
        [InlineData("201", "fr", "https://trailers.example.com/201-eng.mp4")]
        [InlineData("202", "de", "https://trailers.example.com/202-fra.mp4")]
        public async Task TrailersFallBackToEnglishThenAll(string movieId, string language, string trailer)
        {
            var info = new MovieInfo { ProviderIds = Ids("Tvdb", movieId), MetadataLanguage = language };

            var movie = (await NewServer().Metadata<Movie, MovieInfo>(info)).Item;

            Assert.Equal(new[] { trailer }, movie.RemoteTrailers);
        }

        [Fact]
        public async Task ArtworkTypesMapToImageTypesWithSizeAndScoreOnlyWhenGiven()
        {
            var images = await NewServer().Images(new Series { ProviderIds = Ids("Tvdb", "101") });

            // Each line reads type, language, width x height, community rating and rating type.
            // The backdrop has no language and no size. The banner has a size but no community
            // rating, and its rating type is Score rather than Likes.
            var expected = new[]
            {
                "Primary en 680x1000 120 Likes",
                "Primary de 680x1000 80 Likes",
                "Backdrop  x 50 Likes",
                "Banner en 758x140  Score",
                "Art en 1000x562 10 Likes",
                "Logo pt-br 800x310 7 Likes"
            };
            Assert.Equal(expected, images.Select(i => $"{i.Type} {i.Language} {i.Width}x{i.Height} {i.CommunityRating} {i.RatingType}"));
        }

        [Theory]
        [InlineData("https://example.org/a.jpg", "https://example.org/a.jpg")]
        [InlineData("/banners/a.jpg", "https://www.thetvdb.com/banners/a.jpg")]
        [InlineData("banners/a.jpg", "https://www.thetvdb.com/banners/a.jpg")]
        [InlineData("/episodes/a.jpg", "https://www.thetvdb.com/banners/episodes/a.jpg")]
        public void ImageUrlsGoUnderTheBannersFolder(string subUrl, string url)
        {
            // Absolute URLs stay unchanged. A relative path gets the site prefix, and "/banners"
            // is added only when the path does not already start with it.
            Assert.Equal(url, TvdbHelper.GetImageUrl(subUrl));
        }

        [Theory]
        [InlineData("success", false)]
        [InlineData("SUCCESS", false)]
        [InlineData("failure", true)]
        [InlineData(null, true)]
        public void OnlyASuccessfulResponsePasses(string status, bool throws)
        {
            // "SUCCESS" passes, so the status check ignores case; a null status fails.
            var response = new BaseTvdbResponse { status = status, message = "why" };

            // Record.Exception returns null when nothing is thrown.
            var error = Record.Exception(response.ThrowIfNotSuccessful);

            // A failure counts only if the thrown message carries the response's message text.
            Assert.Equal(throws, error != null && error.Message.Contains("why"));
        }

        [Theory]
        [InlineData("101", "1003", null, null, null, SeriesDisplayOrder.Default, "1003 1x3")]
        [InlineData("101", "1004", 1, 1, null, SeriesDisplayOrder.Default, "1004 2x1")]
        [InlineData("101", null, 1, 2, null, SeriesDisplayOrder.Default, "1002 1x2")]
        [InlineData("101", null, 1, 2, null, SeriesDisplayOrder.Dvd, "1003 1x2")]
        [InlineData("101", null, null, null, "2011-09-26", SeriesDisplayOrder.Default, "1003 1x3")]
        [InlineData("999", null, 1, 1, null, SeriesDisplayOrder.Default, "")]
        [InlineData(null, null, 1, 1, null, SeriesDisplayOrder.Default, "")]
        public async Task EpisodesAreFoundByIdThenNumbersThenAirDate(string seriesId, string id, int? season, int? number, string aired, SeriesDisplayOrder order, string expected)
        {
            // Traced: id 1003 alone gives 1x3. Id 1004 wins over numbers 1x1 and gives 2x1.
            // Numbers 1x2 give 1002 in default order but 1003 in DVD order, still reported as 1x2.
            // An air date alone finds 1003. An unknown or missing series id gives no results.
            var info = new EpisodeInfo
            {
                SeriesProviderIds = seriesId == null ? new ProviderIdDictionary() : Ids("Tvdb", seriesId),
                ProviderIds = id == null ? new ProviderIdDictionary() : Ids("Tvdb", id),
                ParentIndexNumber = season,
                IndexNumber = number,
                PremiereDate = aired == null ? null : DateTimeOffset.Parse(aired),
                SeriesDisplayOrder = order
            };

            var results = await NewServer().Search<Episode, EpisodeInfo>(info);

            // No results join to the empty string, which is what the last two rows expect.
            Assert.Equal(expected, string.Join(",", results.Select(i => $"{i.ProviderIds["Tvdb"]} {i.ParentIndexNumber}x{i.IndexNumber}")));
        }

        [Theory]
        [InlineData("US", "TV-14")]
        [InlineData("DE", "12")]
        [InlineData(null, "TV-14")]
        [InlineData("FR", null)]
        public void ContentRatingsMatchTheCountry(string country, string expected)
        {
            // The cast to TvdbEpisodeProvider reaches GetContentRating; it throws if the part has
            // another type.
            var provider = (TvdbEpisodeProvider)NewServer().Part<IRemoteMetadataProviderWithOptions<Episode, EpisodeInfo>>();
            var ratings = new List<TvdbContentRating>
            {
                new TvdbContentRating { name = "TV-14", country = "usa" },
                new TvdbContentRating { name = "12", country = "deu" }
            };

            // Two-letter country codes are matched against the three-letter codes on ratings. A
            // null country yields the US rating, and FR, with no matching rating, yields null.
            Assert.Equal(expected, provider.GetContentRating(ratings, country)?.name);
        }
    }
}
