/*
 * Turns a database cross-reference into a provider id pair the server can store, rewriting
 * recognized source names to the server's own provider keys.
 */
using MediaBrowser.Model.Entities;
using System;
using System.Collections.Generic;

namespace Tvdb
{
    public class RemoteId
    {
        public string id { get; set; }
        public int type { get; set; }
        public string sourceName { get; set; }

        /// <summary>
        /// Source names are matched without case, and both tms spellings map to the same server
        /// key. Any other source name, including null, passes through unchanged as the key, and the
        /// id is always used as given; an unknown source abc with id 7 yields the pair abc, 7.
        /// </summary>
        public KeyValuePair<string,string> GetProviderId()
        {
            var name = sourceName;
            if (string.Equals(name, "TheMovieDB.com", StringComparison.OrdinalIgnoreCase))
            {
                name = MetadataProviders.Tmdb.ToString();
            }
            else if (string.Equals(name, "TV.com", StringComparison.OrdinalIgnoreCase))
            {
                name = MetadataProviders.Tvcom.ToString();
            }
            else if (string.Equals(name, "tms (zap2it)", StringComparison.OrdinalIgnoreCase))
            {
                name = MetadataProviders.Zap2It.ToString();
            }
            else if (string.Equals(name, "tms", StringComparison.OrdinalIgnoreCase))
            {
                name = MetadataProviders.Zap2It.ToString();
            }

            return new KeyValuePair<string, string>(name, id);
        }
    }
}
