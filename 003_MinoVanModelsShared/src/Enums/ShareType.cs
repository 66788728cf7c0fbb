/*
 * Sharing scope values: 0 is Undefined, followed by Private, Shared and Public.
 */
namespace MinoVan.Models.Shared.Enums
{
    public enum ShareType
    {
        Undefined = 0,
        Private = 1,
        Shared = 2,
        Public = 3,
    }
}
