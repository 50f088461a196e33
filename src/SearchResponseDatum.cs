/*
 * Holds one match from the search endpoint, filled by deserializing JSON whose keys match these
 * property names. The base provider's ToRemoteSearchResult reads these fields: translations and
 * overviews first, with name and overview as fallbacks, and also first_air_time, year, image_url,
 * tvdb_id and remote_ids.
 */
using System.Collections.Generic;

namespace Tvdb
{
    public class SearchResponseDatum
    {
        public string objectID { get; set; }
        public List<string> aliases { get; set; }
        public string country { get; set; }
        public string id { get; set; }
        public string image_url { get; set; }
        public string name { get; set; }
        public string name_translated { get; set; }
        public string first_air_time { get; set; }
        public string overview { get; set; }
        public List<string> overview_translated { get; set; }
        public string primary_language { get; set; }
        public string status { get; set; }
        public string type { get; set; }
        public string tvdb_id { get; set; }
        public string year { get; set; }
        public string slug { get; set; }
        public string network { get; set; }
        public string thumbnail { get; set; }
        /// <summary>
        /// These three start out as empty objects, so ToRemoteSearchResult can call GetValue on
        /// them and loop over remote_ids without a null check, unless the deserializer assigns
        /// null.
        /// </summary>
        public List<RemoteId> remote_ids { get; set; } = new List<RemoteId>();
        public LocalizedStringSet translations { get; set; } = new LocalizedStringSet();
        public LocalizedStringSet overviews { get; set; } = new LocalizedStringSet();
    }
}
