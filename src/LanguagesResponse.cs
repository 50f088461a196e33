/*
 * Shapes the language list that EntryPoint reads from an embedded resource at startup; when
 * language codes are converted, only each entry's id is compared.
 */
using System.Collections.Generic;

namespace Tvdb
{
    public class TvdbLanguageInfo
    {
        public string id { get; set; }
        public string name { get; set; }
        public string nativeName { get; set; }
        public object shortCode { get; set; }
    }

    public class LanguagesResponse
    {
        public string status { get; set; }

        public List<TvdbLanguageInfo> data { get; set; }
    }
}
