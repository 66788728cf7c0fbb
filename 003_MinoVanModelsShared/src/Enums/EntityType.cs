/*
 * Entity categories with explicit values 0 to 5; Undefined 0 is the default.
 */
namespace MinoVan.Models.Shared.Enums
{
    public enum EntityType
    {
        Undefined = 0,
        Meeting = 1,
        Topic = 2,
        Attachment = 3,
        Task = 4,
        Decision = 5,
    }
}
