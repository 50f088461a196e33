/*
 * Plain deserialization shapes for a company type and for a generic typed record, each an id with
 * names.
 */
namespace Tvdb
{
    public class CompanyType
    {
        public int companyTypeId { get; set; }

        public string companyTypeName { get; set; }
    }

    public class TvdbType
    {
        public int id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
    }
}
