/*
 * Enumerations for account status, operation kind, search sort order and client link state;
 * explicit values keep each member's number fixed even if members are reordered.
 */
namespace SecureDrive.Api.Enum
{
    public enum status
    {
        WAITING_CONFIRMATION = 0,
        WAITING_ENV = 1,
        ACTIVE = 2,
        GRACE = 3,
        SUSPENDED = 4
    }

    public enum OperetionRequestEnum
    {
        PUT = 0,
        COPY = 1,
        DELETE = 2
    }

    public enum SearchSortOrderEnum
    {
        LMTIME = 0,
        NAME = 1,
        SIZE = 2
    }
    public enum statusClient
    {
        UNLINKED = 0, LINKED = 1
    }
}
