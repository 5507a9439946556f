/*
 * Declares a query string, a SearchSortOrderEnum sort key and a reverse flag.
 */
using SecureDrive.Model.Enum;

namespace SecureDrive.Model.Search
{
    public interface ISearchParams
    {
        string query { get; set; }
        SearchSortOrderEnum order_by { get; set; }
        bool reverse { get; set; }
    }
}
