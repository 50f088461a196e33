/*
 * Names the two translatable text fields of a record: name and overview.
 */
namespace Tvdb
{
    public enum TranslationField
    {
        Name,
        Overview
    }
}
