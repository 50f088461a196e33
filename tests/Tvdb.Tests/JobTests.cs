/*
 * One test a job of the plug-in, each through the server stand-in and the API stand-in.
 */
using MediaBrowser.Common.Plugins;
using MediaBrowser.Controller.Entities;
using MediaBrowser.Controller.Entities.Movies;
using MediaBrowser.Controller.Entities.TV;
using MediaBrowser.Controller.Providers;
using MediaBrowser.Model.Drawing;
using MediaBrowser.Model.Entities;
using MediaBrowser.Model.Net;
using MediaBrowser.Model.Providers;
using static Tvdb.Tests.Harness;

namespace Tvdb.Tests
{
    public class JobTests
    {
        /// <summary>
        /// Eight bytes that both the plugin thumbnail and the downloaded image content are expected
        /// to start with; Head reads exactly this many, so the two always compare arrays of equal
        /// length.
        /// </summary>
        private static readonly byte[] PngSignature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        private static byte[] Head(Stream stream)
        {
            var head = new byte[8];
            // ReadExactly throws EndOfStreamException if the stream ends before eight bytes, so a
            // short stream fails the test rather than comparing a partly filled array.
            stream.ReadExactly(head);
            return head;
        }

        [Fact]
        public void PluginRegistersWithItsEmbeddedThumbnail()
        {
            var plugin = NewServer().Part<BasePlugin>();
            // The plugin part must also implement IHasThumbImage; if it does not, this cast throws
            // InvalidCastException and the test fails here.
            var thumb = (IHasThumbImage)plugin;

            // The using block disposes the thumbnail stream once its first bytes are checked.
            using (var stream = thumb.GetThumbImage())
            {
                Assert.Equal(PngSignature, Head(stream));
            }
            Assert.Equal(ImageFormat.Png, thumb.ThumbImageFormat);
            Assert.Equal(new Guid("7FB7FF5E-5407-4F74-8990-B7AA643085D2"), plugin.Id);
            Assert.Equal("TheTVDB", plugin.Name);
        }

        /// <summary>
        /// Each row is a server code, the code expected for TheTVDB, and the server code expected
        /// when converting that TheTVDB code back. The round trip is not always the identity:
        /// "zh-cn" becomes "zho", which comes back as "zh-hk"; "fr-ca" becomes "fra", which comes
        /// back as "fr". An unknown code such as "xx" passes through unchanged both ways.
        /// </summary>
        [Theory]
        [InlineData("de", "deu", "de")]
        [InlineData("en", "eng", "en")]
        [InlineData("pt-br", "pt", "pt-br")]
        [InlineData("pt", "por", "pt")]
        [InlineData("zh-tw", "zhtw", "zh-tw")]
        [InlineData("zh-cn", "zho", "zh-hk")]
        [InlineData("fr-ca", "fra", "fr")]
        [InlineData("is", "ice", "is")]
        [InlineData("xx", "xx", "xx")]
        public void LanguageCodesConvertBothWays(string serverCode, string tvdbCode, string back)
        {
            var entryPoint = NewServer().Part<EntryPoint>();

            Assert.Equal(tvdbCode, entryPoint.ConvertToTvdbLanguage(serverCode));
            // The reverse conversion starts from the row's tvdbCode, not from the result of the
            // first call, though the assertion above makes them equal.
            Assert.Equal(back, entryPoint.ConvertToServerLanguage(tvdbCode));
        }

        [Fact]
        public async Task SignsInOnceSendsTheTokenAndTriesAgainAfterAFailedLoginOrARejectedToken()
        {
            // With FailedLogins set to 1, the first search is expected to throw with "failure" in
            // its message. The counts below show that the second search logs in again and that the
            // third reuses that token.
            var http = new RecordingHttpClient { FailedLogins = 1 };
            var server = NewServer(http);
            var info = new MovieInfo { Name = "Saltwind" };

            // Assert.ThrowsAsync<Exception> requires the exact type Exception, so a subclass such
            // as HttpException would fail this line.
            var error = await Assert.ThrowsAsync<Exception>(() => server.Search<Movie, MovieInfo>(info));
            Assert.Contains("failure", error.Message);
            await server.Search<Movie, MovieInfo>(info);
            await server.Search<Movie, MovieInfo>(info);

            // Traced: the failed login, then one successful login on the second search. The third
            // search sends no login, so there are two /login requests and two other requests, one
            // per successful search.
            Assert.Equal(2, http.Requests.Count(i => i.Url.EndsWith("/login")));
            var calls = http.Requests.Where(i => !i.Url.EndsWith("/login")).ToList();
            Assert.Equal(2, calls.Count);
            // Every non-login request must carry the token currently held in
            // EntryPoint.BearerToken as a Bearer Authorization header.
            Assert.All(calls, i => Assert.Equal("Bearer " + EntryPoint.BearerToken, i.RequestHeaders["Authorization"]));

            // BearerToken is reached through the type, so this value is shared by everything in
            // the process. With a token the API rejects, the next search throws HttpException, and
            // the one after it must sign in again and return one result.
            EntryPoint.BearerToken = "expired";
            await Assert.ThrowsAsync<HttpException>(() => server.Search<Movie, MovieInfo>(info));
            Assert.Single(await server.Search<Movie, MovieInfo>(info));
        }

        /// <summary>
        /// Rows give a search name, an optional "Key=value" provider id, an optional air date, and
        /// the expected names joined by "|". A name with trailing punctuation or a "(US)" suffix
        /// still finds series 101, as do its IMDb and Zap2It ids. The name "or" matches two series,
        /// and an air date of 2020-01-01 narrows that to one.
        /// </summary>
        [Theory]
        [InlineData("Harbor Lights: Dawn!", null, null, "Hafenlichter: Morgengrauen")]
        [InlineData("Harbor Lights: Dawn (US)", null, null, "Hafenlichter: Morgengrauen")]
        [InlineData(null, "Imdb=tt1010101", null, "Hafenlichter: Morgengrauen")]
        [InlineData(null, "Zap2It=EP0123456", null, "Hafenlichter: Morgengrauen")]
        [InlineData(null, "Tvdb=102", null, "Der Kupfergarten")]
        [InlineData("or", null, null, "Hafenlichter: Morgengrauen|Der Kupfergarten")]
        [InlineData("or", null, "2020-01-01", "Der Kupfergarten")]
        public async Task FindsSeriesInTheServerLanguage(string name, string id, string aired, string expected)
        {
            var info = new SeriesInfo { Name = name, MetadataLanguage = "de" };
            if (id != null)
            {
                // Splitting on '=' yields the provider key and the id; the rows never contain a
                // second '='.
                info.ProviderIds = Ids(id.Split('=')[0], id.Split('=')[1]);
            }
            info.EpisodeAirDate = aired == null ? null : DateTimeOffset.Parse(aired);

            var results = await NewServer().Search<Series, SeriesInfo>(info);

            // string.Join keeps result order, so this assertion also fixes the order in which
            // matches come back.
            Assert.Equal(expected, string.Join("|", results.Select(i => i.Name)));
            Assert.All(results, i => Assert.Equal("TheTVDB", i.SearchProviderName));
        }

        [Fact]
        public async Task SeriesMetadataIsTranslatedAndItsFileReusedFor12Hours()
        {
            // A fresh folder makes sure the single series.json found below was written by this
            // test's first metadata call.
            var cache = NewFolder();
            var server = NewServer(cachePath: cache);
            var info = new SeriesInfo { MetadataLanguage = "de", MetadataCountryCode = "DE", ProviderIds = Ids("Tvdb", "101") };

            var result = await server.Metadata<Series, SeriesInfo>(info);

            var series = result.Item;
            // Every field below comes from series 101 with German language and country DE. That
            // combination is why the name and overview are German and the rating is "12".
            Assert.True(result.HasMetadata);
            Assert.Equal("Hafenlichter: Morgengrauen", series.Name);
            Assert.StartsWith("Die Tochter", series.Overview);
            Assert.Equal(SeriesStatus.Ended, series.Status);
            Assert.Equal(new DateTime(2011, 9, 12), series.PremiereDate.Value.Date);
            Assert.Equal(new DateTime(2014, 3, 3), series.EndDate.Value.Date);
            Assert.Equal(TimeSpan.FromMinutes(45).Ticks, series.RunTimeTicks);
            Assert.Equal(new[] { "Drama", "Mystery" }, series.Genres);
            Assert.Equal(new[] { "Northlight Pictures", "Bayside Broadcasting" }, series.Studios);
            Assert.Equal("12", series.OfficialRating);
            Assert.Equal("SH0123456", series.GetProviderId(MetadataProviders.Zap2It));
            Assert.Equal(new[] { "Dorian Pell", "Ilse Varnholt", "Renata Osk" }, result.People.Select(i => i.Name));

            // Single fails unless exactly one series.json exists anywhere under the cache folder.
            var file = Directory.GetFiles(cache, "series.json", SearchOption.AllDirectories).Single();
            // Rewriting the cached name shows that the next call reads this file rather than
            // fetching again.
            File.WriteAllText(file, File.ReadAllText(file).Replace("Hafenlichter: Morgengrauen", "From the cache"));
            Assert.Equal("From the cache", (await server.Metadata<Series, SeriesInfo>(info)).Item.Name);
            // Backdating the file by 13 hours puts it past the 12-hour reuse window, so the next
            // call fetches again and the German name returns.
            File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddHours(-13));
            Assert.Equal("Hafenlichter: Morgengrauen", (await server.Metadata<Series, SeriesInfo>(info)).Item.Name);
            // A lookup by name alone, with no provider ids, resolves "Copper" to a different
            // series.
            Assert.Equal("Der Kupfergarten", (await server.Metadata<Series, SeriesInfo>(new SeriesInfo { Name = "Copper", MetadataLanguage = "de" })).Item.Name);
        }

        [Fact]
        public async Task ListsASeriesEpisodesInDvdOrderTranslated()
        {
            // DVD display order changes which episodes carry which numbers. The expected list
            // keeps "Last Crossing" in English while the other titles are German.
            var info = new SeriesInfo { ProviderIds = Ids("Tvdb", "101"), DisplayOrder = SeriesDisplayOrder.Dvd, MetadataLanguage = "de" };

            var episodes = await NewServer().Part<ISeriesMetadataProvider>().GetAllEpisodes(info, CancellationToken.None);

            var expected = new[] { "1.1 Ebbe", "1.2 Nebelhorn", "1.3 Der Laternenanzünder", "2.1 Nordmole", "2.2 Last Crossing" };
            // Each episode is formatted as season.episode followed by its name, so both the
            // numbering and the order of the list are checked.
            Assert.Equal(expected, episodes.Select(i => $"{i.ParentIndexNumber}.{i.IndexNumber} {i.Name}"));
            Assert.Equal("tt2010001", episodes[0].ProviderIds["Imdb"]);
        }

        [Fact]
        public async Task EpisodeMetadataHasItsGuestStar()
        {
            // The episode is located through the series id plus season 1, episode 2, without any
            // episode id of its own.
            var info = new EpisodeInfo { SeriesProviderIds = Ids("Tvdb", "101"), ParentIndexNumber = 1, IndexNumber = 2, MetadataLanguage = "de" };

            var result = await NewServer().Metadata<Episode, EpisodeInfo>(info);

            var episode = result.Item;
            Assert.Equal("Der Laternenanzünder", episode.Name);
            Assert.Equal("Ein Fremder fragt nach dem alten Lampenraum.", episode.Overview);
            // The episode's own TheTVDB id, 1002, is filled in from the lookup.
            Assert.Equal("1002", episode.GetProviderId(MetadataProviders.Tvdb));
            Assert.Equal(new DateTime(2011, 9, 19), episode.PremiereDate.Value.Date);
            // Assert.Single means only the guest star is returned for the episode, not the series
            // cast.
            var guest = Assert.Single(result.People);
            Assert.Equal(("Dorian Pell", "The Stranger", PersonType.GuestStar), (guest.Name, guest.Role, guest.Type));
        }

        [Fact]
        public async Task FindsAndDescribesAMovie()
        {
            var server = NewServer();

            var found = Assert.Single(await server.Search<Movie, MovieInfo>(new MovieInfo { Name = "Kartograf", MetadataLanguage = "de" }));
            // Metadata is looked up by the English name while the search above used the German
            // one; both must resolve to movie 201. Country US yields "PG-13", and language "de"
            // selects the "deu" trailer.
            var result = await server.Metadata<Movie, MovieInfo>(new MovieInfo { Name = "Cartographer", MetadataLanguage = "de", MetadataCountryCode = "US" });

            Assert.Equal(("Der gläserne Kartograf", "201"), (found.Name, found.ProviderIds["Tvdb"]));
            var movie = result.Item;
            Assert.Equal("Der gläserne Kartograf", movie.Name);
            Assert.Equal(new DateTime(2016, 10, 7), movie.PremiereDate.Value.Date);
            Assert.Equal(new[] { "https://trailers.example.com/201-deu.mp4" }, movie.RemoteTrailers);
            Assert.Equal(new[] { "Prism Gate Films" }, movie.Studios);
            Assert.Equal("PG-13", movie.OfficialRating);
            Assert.Equal("80201", movie.GetProviderId(MetadataProviders.Tmdb));
            // Roles come back in this order: two character roles, then "Director" as the role of
            // the director.
            Assert.Equal(new[] { "Vera Lind", "Elias Brand", "Director" }, result.People.Select(i => i.Role));
        }

        [Fact]
        public async Task DescribesAPersonByTvdbIdAndNoneForAnUnknownId()
        {
            var server = NewServer();

            var found = Assert.Single(await server.Search<Person, PersonLookupInfo>(new PersonLookupInfo { ProviderIds = Ids("Tvdb", "301") }));
            // Person 302 checks the death date; person 304 is an id with no data. The same id also
            // yields no images in FetchesImagesOfEachKind.
            var dead = (await server.Metadata<Person, PersonLookupInfo>(new PersonLookupInfo { ProviderIds = Ids("Tvdb", "302") })).Item;
            var unknown = await server.Metadata<Person, PersonLookupInfo>(new PersonLookupInfo { ProviderIds = Ids("Tvdb", "304") });

            Assert.Equal(("Ilse Varnholt", "TheTVDB", "301"), (found.Name, found.SearchProviderName, found.ProviderIds["Tvdb"]));
            Assert.Equal(new DateTime(1978, 4, 12), found.PremiereDate.Value.Date);
            // A death date is mapped to EndDate, and this person ends up with no production
            // locations.
            Assert.Equal((new DateTime(2022, 8, 9), 0), (dead.EndDate.Value.Date, dead.ProductionLocations.Length));
            Assert.False(unknown.HasMetadata);
        }

        [Fact]
        public async Task FetchesImagesOfEachKind()
        {
            var server = NewServer();
            var series = new Series { ProviderIds = Ids("Tvdb", "101") };
            // Same series id as above, but DVD order; this changes which season record supplies
            // the images.
            var dvdSeries = new Series { ProviderIds = Ids("Tvdb", "101"), DisplayOrder = SeriesDisplayOrder.Dvd };

            var seasonImages = await server.Images(new Season { Series = series, IndexNumber = 1 });
            var dvdSeasonImages = await server.Images(new Season { Series = dvdSeries, IndexNumber = 1 });
            var episodeImages = await server.Images(new Episode { Series = series, ParentIndexNumber = 1, IndexNumber = 2 });
            var movieImages = await server.Images(new Movie { ProviderIds = Ids("Tvdb", "201") });
            var personImages = await server.Images(new Person { ProviderIds = Ids("Tvdb", "301") });
            // Series id 109 has no data behind it, so images for its season must come back empty.
            var unknownSeason = new Season { Series = new Series { ProviderIds = Ids("Tvdb", "109") }, IndexNumber = 1 };

            // The six series images are listed one by one in
            // RuleTests.ArtworkTypesMapToImageTypesWithSizeAndScoreOnlyWhenGiven.
            Assert.Equal(6, (await server.Images(series)).Count);
            Assert.Equal(new[] { ImageType.Primary, ImageType.Banner }, seasonImages.Select(i => i.Type));
            // In DVD order, season 1 maps to the season record whose id 1021 appears in the URL,
            // and it has a single poster.
            Assert.EndsWith("/1021/posters/9013.jpg", Assert.Single(dvdSeasonImages).Url);
            // The episode's relative image path is completed under the banners folder, as
            // ImageUrlsGoUnderTheBannersFolder checks.
            Assert.Equal("https://www.thetvdb.com/banners/episodes/101/1002.jpg", Assert.Single(episodeImages).Url);
            Assert.Equal(new[] { ImageType.Primary, ImageType.Backdrop, ImageType.Banner, ImageType.Art, ImageType.Logo }, movieImages.Select(i => i.Type));
            Assert.Equal("https://artworks.thetvdb.com/banners/person/301/primary.jpg", Assert.Single(personImages).Url);
            Assert.Empty(await server.Images(unknownSeason));
            Assert.Empty(await server.Images(new Person { ProviderIds = Ids("Tvdb", "304") }));
            Assert.All(seasonImages.Concat(episodeImages).Concat(movieImages).Concat(personImages), i => Assert.Equal("TheTVDB", i.ProviderName));
        }

        [Fact]
        public async Task DownloadsAnImage()
        {
            // First takes whichever image provider the server lists first.
            var provider = NewServer().Parts<IRemoteImageProviderWithOptions>().First();

            // The using block disposes the response, and with it its content stream, after the
            // first bytes are read.
            using (var response = await provider.GetImageResponse("https://artworks.thetvdb.com/banners/series/101/posters/9001.jpg", CancellationToken.None))
            {
                Assert.Equal(PngSignature, Head(response.Content));
            }
        }

        /// <summary>
        /// A null URL means seasons get no link. Otherwise, string.Format fills {0} with "7".
        /// </summary>
        [Theory]
        [InlineData("series", "https://thetvdb.com/?tab=series&id=7")]
        [InlineData("season", null)]
        [InlineData("episode", "https://thetvdb.com/?tab=episode&id=7")]
        [InlineData("movie", "https://thetvdb.com/dereferrer/movie/7")]
        [InlineData("person", "https://thetvdb.com/people/7")]
        public void LinksEachItemToTheDatabasesSite(string kind, string url)
        {
            BaseItem item = kind switch
            {
                "series" => new Series(),
                "season" => new Season(),
                "episode" => new Episode(),
                "movie" => new Movie(),
                _ => new Person()
            };

            // Exactly one IExternalId part must support each kind of item; none or two fail
            // Assert.Single.
            var externalId = Assert.Single(NewServer().Parts<IExternalId>(), i => i.Supports(item));

            Assert.Equal("Tvdb", externalId.Key);
            // A null UrlFormatString is compared as null instead of being formatted, which covers
            // the season row.
            Assert.Equal(url, externalId.UrlFormatString == null ? null : string.Format(externalId.UrlFormatString, "7"));
        }
    }
}
