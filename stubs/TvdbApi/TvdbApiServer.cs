/*
 * Stands in for the remote TV database's v4 web API: its /v4 routes, answered from the data file
 * (TVDB_DATA, else data.json beside the assembly) read anew on each call, and a blank PNG for any
 * other path (artwork). TVDB_PAGE_SIZE sets the episode page size (500 by default).
 */
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace TvdbApi
{
    public static class TvdbApiServer
    {
        private const StringComparison IgnoreCase = StringComparison.OrdinalIgnoreCase;

        // A blank 1x1 white greyscale PNG, the placeholder for every artwork.
        private static readonly byte[] _png =
        {
            137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82, 0, 0, 0, 1, 0, 0, 0, 1, 8, 0,
            0, 0, 0, 58, 126, 155, 85, 0, 0, 0, 10, 73, 68, 65, 84, 120, 218, 99, 248, 15, 0, 1, 1, 1,
            0, 28, 176, 140, 153, 0, 0, 0, 0, 73, 69, 78, 68, 174, 66, 96, 130
        };

        /// <summary>
        /// Creates the app with all routes. Settings come from the configuration, so environment
        /// variables and arguments such as "--TVDB_PAGE_SIZE", "2" both work.
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            var app = builder.Build();
            var config = app.Configuration;
            var tokens = new ConcurrentDictionary<string, bool>();

            JsonObject Load()
            {
                var path = config["TVDB_DATA"];
                path = string.IsNullOrEmpty(path) ? Path.Combine(AppContext.BaseDirectory, "data.json") : path;
                return JsonNode.Parse(File.ReadAllText(path))!.AsObject();
            }

            app.Use(async (context, next) =>
            {
                var path = context.Request.Path;
                var header = context.Request.Headers.Authorization.ToString();
                var token = header.StartsWith("Bearer ", IgnoreCase) ? header.Substring(7).Trim() : "";
                // Tokens are kept only in memory for as long as the app runs and never expire,
                // unlike the real API's tokens, which lapse after a time.
                if (path.StartsWithSegments("/v4") && !path.Equals("/v4/login", IgnoreCase) && !tokens.ContainsKey(token))
                {
                    await Fail(401, "Unauthorized").ExecuteAsync(context);
                    return;
                }
                await next(context);
            });

            app.MapPost("/v4/login", async (HttpRequest request) =>
            {
                string? key = null;
                try
                {
                    key = (await JsonNode.ParseAsync(request.Body))?["apikey"]?.GetValue<string>();
                }
                catch (Exception error) when (error is JsonException or InvalidOperationException)
                {
                }
                // Any non-empty apikey is accepted and gets a fresh token, unlike the real API,
                // which refuses a key it does not know with a 401.
                if (string.IsNullOrEmpty(key))
                {
                    return Fail(401, "An apikey is required");
                }
                var token = Guid.NewGuid().ToString("N");
                tokens[token] = true;
                return Ok(new JsonObject { ["token"] = token });
            });

            app.MapGet("/v4/search", (string? type, string? q, string? year, string? remote_id) =>
            {
                var data = Load();
                var hits = new JsonArray();
                foreach (var kind in new[] { "series", "movie" }.Where(k => string.IsNullOrEmpty(type) || type.Equals(k, IgnoreCase)))
                {
                    // Matching is a plain case-insensitive substring test on names, aliases and
                    // name translations, and a missing q matches every item; the real API ranks
                    // its hits through a full-text search engine instead.
                    var found = Items(data, kind == "movie" ? "movies" : kind).Where(item => string.IsNullOrEmpty(remote_id)
                        ? Names(item).Any(n => n.Contains(q ?? "", IgnoreCase)) && (string.IsNullOrEmpty(year) || Year(item) == year)
                        : Items(item, "remoteIds").Any(r => remote_id.Equals((string?)r["id"], IgnoreCase)));
                    foreach (var item in found)
                    {
                        hits.Add(ToHit(item, kind));
                    }
                }
                return Ok(hits);
            });

            app.MapGet("/v4/{kind}/{id}/extended", (string kind, string id, string? meta) =>
            {
                var known = new[] { "series", "movies", "people", "episodes" }.Contains(kind);
                if ((known ? Find(Load(), kind, id) : null)?.DeepClone() is not JsonObject record)
                {
                    return Fail(404, "Not found");
                }
                record.Remove("orders");
                if (meta == null || !meta.Split(',').Contains("translations"))
                {
                    record.Remove("translations");
                }
                return Ok(record);
            });

            app.MapGet("/v4/series/{id}/episodes/{seasonType}/{lang?}", (HttpRequest request, string id, string seasonType, string? lang, int? page) =>
            {
                var size = int.TryParse(config["TVDB_PAGE_SIZE"], out var number) && number > 0 ? number : 500;
                return Episodes(request, Load(), id, seasonType, lang, Math.Max(page ?? 0, 0), size);
            });

            app.MapFallback("{*path}", (HttpRequest request) =>
                request.Path.StartsWithSegments("/v4") ? Fail(404, "Not found") : Results.Bytes(_png, "image/png"));
            return app;
        }

        private static IResult Episodes(HttpRequest request, JsonObject data, string id, string seasonType, string? lang, int page, int size)
        {
            var series = Find(data, "series", id);
            if (series == null)
            {
                return Fail(404, "Not found");
            }
            // The record's own numbering is the official order; its "orders" member holds the others.
            var official = seasonType.Equals("official", IgnoreCase);
            var listed = Items(data, "episodes")
                .Where(e => e["seriesId"]?.ToString() == id)
                .Select(e => (Episode: e, Order: official ? e : e["orders"]?[seasonType.ToLowerInvariant()]))
                .Where(e => e.Order != null)
                .OrderBy(e => (int?)e.Order!["seasonNumber"]).ThenBy(e => (int?)e.Order!["number"])
                .ToList();
            var episodes = new JsonArray();
            foreach (var (episode, order) in listed.Skip(page * size).Take(size))
            {
                var item = new JsonObject();
                foreach (var field in new[] { "id", "seriesId", "name", "overview", "aired", "runtime", "image", "remoteIds" })
                {
                    item[field] = Copy(episode[field]);
                }
                if (lang != null)
                {
                    // That language's text, or null where the episode has none in it.
                    JsonNode? Translated(string field) => Copy(Items(episode["translations"], field + "Translations")
                        .FirstOrDefault(t => lang.Equals((string?)t["language"], IgnoreCase))?[field]);
                    item["name"] = Translated("name");
                    item["overview"] = Translated("overview");
                }
                item["seasonNumber"] = Copy(order!["seasonNumber"]);
                item["number"] = Copy(order["number"]);
                episodes.Add(item);
            }
            var self = $"{request.Scheme}://{request.Host}{request.Path}?page=";
            var links = new JsonObject
            {
                ["prev"] = page > 0 ? self + (page - 1) : null,
                ["self"] = self + page,
                ["next"] = (page + 1) * size < listed.Count ? self + (page + 1) : null,
                ["total_items"] = listed.Count,
                ["page_size"] = size
            };
            var head = new JsonObject { ["id"] = Copy(series["id"]), ["name"] = Copy(series["name"]) };
            return Ok(new JsonObject { ["series"] = head, ["episodes"] = episodes }, links);
        }

        private static JsonObject ToHit(JsonNode item, string type)
        {
            var id = $"{type}-{item["id"]}";
            var overviews = Items(item["translations"], "overviewTranslations").ToList();
            var primary = overviews.FirstOrDefault(o => (bool?)o["IsPrimary"] == true) ?? overviews.FirstOrDefault();
            var hit = new JsonObject { ["objectID"] = id, ["id"] = id, ["tvdb_id"] = item["id"]?.ToString(), ["type"] = type };
            var copied = new[]
            {
                ("name", item["name"]), ("overview", primary?["overview"]), ("slug", item["slug"]), ("image_url", item["image"]),
                ("first_air_time", item["firstAired"] ?? item["first_release"]?["date"]), ("year", Year(item)),
                ("status", item["status"]?["name"]), ("primary_language", item["originalLanguage"]),
                ("country", item["originalCountry"]), ("remote_ids", item["remoteIds"] ?? new JsonArray())
            };
            foreach (var (field, value) in copied)
            {
                hit[field] = Copy(value);
            }
            hit["aliases"] = new JsonArray(Items(item, "aliases").Select(a => Copy(a["name"])).ToArray());
            hit["translations"] = ByLanguage(Items(item["translations"], "nameTranslations"), "name");
            hit["overviews"] = ByLanguage(overviews, "overview");
            return hit;
        }

        private static IEnumerable<string> Names(JsonNode item) => new[] { item }.Concat(Items(item, "aliases"))
            .Concat(Items(item["translations"], "nameTranslations")).Select(n => (string?)n["name"]).OfType<string>();

        // The year of a series' first airing or of a movie's first release.
        private static string? Year(JsonNode item) =>
            (string?)(item["firstAired"] ?? item["first_release"]?["date"]) is { Length: >= 4 } date ? date[..4] : null;

        private static JsonObject ByLanguage(IEnumerable<JsonNode> entries, string field)
        {
            var result = new JsonObject();
            foreach (var entry in entries)
            {
                if ((string?)entry["language"] is string language)
                {
                    result[language] = Copy(entry[field]);
                }
            }
            return result;
        }

        private static JsonNode? Find(JsonObject data, string kind, string id) =>
            Items(data, kind).FirstOrDefault(i => i["id"]?.ToString() == id);

        private static IEnumerable<JsonNode> Items(JsonNode? node, string? member = null) =>
            (member == null ? node : node?[member]) is JsonArray array ? array.OfType<JsonNode>() : Enumerable.Empty<JsonNode>();

        private static JsonNode? Copy(JsonNode? node) => node?.DeepClone();

        private static IResult Ok(JsonNode data, JsonObject? links = null) =>
            Reply(200, new JsonObject { ["status"] = "success", ["data"] = data, ["links"] = links });

        private static IResult Fail(int code, string message) =>
            Reply(code, new JsonObject { ["status"] = "failure", ["message"] = message, ["data"] = null });

        private static IResult Reply(int code, JsonObject body)
        {
            if (body["links"] == null)
            {
                body.Remove("links");
            }
            return Results.Text(body.ToJsonString(), "application/json", null, code);
        }
    }
}
