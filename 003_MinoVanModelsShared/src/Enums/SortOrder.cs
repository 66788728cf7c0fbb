/*
 * Sort direction; Ascending is 0, so it is the default.
 */
namespace MinoVan.Models.Shared.Enums
{
    public enum SortOrder
    {
        Ascending,
        Descending
    }
}
