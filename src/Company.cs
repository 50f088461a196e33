/*
 * One company of a series, such as its studio or network.
 */
namespace Tvdb
{
    public class Company
    {
        public string name { get; set; }
    }
}
