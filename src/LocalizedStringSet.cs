/*
 * Looks up a localized string by language code in a provider-id style dictionary and falls back to
 * eng. A null or empty language returns null at once, and stored empty values count as missing.
 */
using MediaBrowser.Model.Entities;

namespace Tvdb
{
    public class LocalizedStringSet : ProviderIdDictionary
    {
        public string GetValue(string language)
        {
            if (string.IsNullOrEmpty(language))
            {
                return null;
            }

            string value;
            if (TryGetValue(language, out value) && !string.IsNullOrEmpty(value))
            {
                return value;
            }

            if (TryGetValue("eng", out value) && !string.IsNullOrEmpty(value))
            {
                return value;
            }

            return null;
        }
    }
}
