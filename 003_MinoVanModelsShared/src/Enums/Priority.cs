/*
 * Priority levels from Low 1 to High 3; 0 is Undefined.
 */
namespace MinoVan.Models.Shared.Enums
{
    public enum Priority
    {
        Undefined = 0,
        Low = 1,
        Normal = 2,
        High = 3,
    }
}
