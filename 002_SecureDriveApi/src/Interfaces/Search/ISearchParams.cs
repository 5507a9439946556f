/*
 * Query, SearchSortOrderEnum sort key and reverse flag for IApiManager.Search.
 */
using SecureDrive.Api.Enum;
namespace SecureDrive.Api.Interfaces.Search
{
    public interface ISearchParams
    {
        string query { get; set; }
        SearchSortOrderEnum order_by { get; set; }
        bool reverse { get; set; }
    }
}
