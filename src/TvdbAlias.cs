/*
 * Carries one alternate name of an item together with its language.
 */
namespace Tvdb
{
    public class TvdbAlias
    {
        public string language { get; set; }
        public string name { get; set; }
    }
}
