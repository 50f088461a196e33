/*
 * Picks the best translation of a name or overview from the lists the database returns for an
 * item. Both public lookups share one fallback chain. It first drops entries whose text for the
 * requested field is empty, then prefers the requested language, then eng, then the primary entry,
 * then whatever entry comes first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tvdb
{
    public class NameTranslation
    {
        public string name { get; set; }
        public object isAlias { get; set; }
        public string overview { get; set; }
        public object tagline { get; set; }
        public string language { get; set; }
        public bool IsPrimary { get; set; }
        public object aliases { get; set; }
    }

    public class Translations
    {
        public object aliases { get; set; }

        public List<NameTranslation> nameTranslations { get; set; } = new List<NameTranslation>();

        public List<NameTranslation> overviewTranslations { get; set; } = new List<NameTranslation>();

        public NameTranslation GetNameTranslation(string language)
        {
            return GetTranslation(nameTranslations, language, TranslationField.Name);
        }

        public NameTranslation GetOverviewTranslation(string language)
        {
            return GetTranslation(overviewTranslations, language, TranslationField.Overview);
        }

        /// <summary>
        /// Returns null only when the list is null or when no entry has non-empty text for the
        /// field. Example: asking for fra when only eng and deu entries have names returns the eng
        /// entry; if there were no eng and no primary entry, the first filtered entry would win.
        /// </summary>
        private NameTranslation GetTranslation(List<NameTranslation> translations, string language, TranslationField field)
        {
            if (translations == null)
            {
                return null;
            }

            if (field == TranslationField.Name)
            {
                // Filtering first means an entry in the requested language with an empty name can
                // never block the fallbacks.
                translations = translations.Where(i => !string.IsNullOrEmpty(i.name)).ToList();
            }
            else if (field == TranslationField.Overview)
            {
                translations = translations.Where(i => !string.IsNullOrEmpty(i.overview)).ToList();
            }

            return translations.FirstOrDefault(i => string.Equals(i.language, language, StringComparison.OrdinalIgnoreCase)) ??
                    translations.FirstOrDefault(i => string.Equals(i.language, "eng", StringComparison.OrdinalIgnoreCase)) ??
                    translations.FirstOrDefault(i => i.IsPrimary) ??
                    translations.FirstOrDefault();
        }
    }
}
