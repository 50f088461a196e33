/*
 * The days of the week a series airs on.
 */
namespace Tvdb
{
    public class TvdbAirsDays
    {
        public int id { get; set; }
        public string name { get; set; }
    }
}
