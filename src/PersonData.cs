/*
 * Shapes a person's record and its response wrapper. The name, image, dates, birthplace, score,
 * gender, characters and translations are typed, while the rest stays as untyped objects. Birth
 * and death are kept as the strings received.
 */
using System.Collections.Generic;

namespace Tvdb
{
    public class PersonData
    {
        public int id { get; set; }
        public string name { get; set; }
        public string image { get; set; }
        public object nameTranslations { get; set; }
        public object overviewTranslations { get; set; }
        public List<object> aliases { get; set; }
        public string birth { get; set; }
        public string death { get; set; }
        public int score { get; set; }
        public string birthPlace { get; set; }
        public object remoteIds { get; set; }
        public int gender { get; set; }
        public List<Character> characters { get; set; }
        public object biographies { get; set; }
        public object races { get; set; }
        public object awards { get; set; }
        public object tagOptions { get; set; }
        /// <summary>
        /// nameTranslations here is an untyped object, so localized text comes only through this
        /// field, which may be null.
        /// </summary>
        public Translations translations { get; set; }
    }

    public class PersonResponse : BaseTvdbResponse
    {
        public PersonData data { get; set; }
    }
}
