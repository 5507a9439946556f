/*
 * Sort keys for search; ISearchParams.order_by holds one of these values.
 */
namespace SecureDrive.Model.Enum
{
    public enum SearchSortOrderEnum
    {
        LMTIME,
        NAME,
        SIZE
    }

}
