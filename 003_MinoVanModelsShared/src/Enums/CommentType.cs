/*
 * Comment categories; Minutes, Topic and Meeting take implicit values 3, 4 and 5.
 */
namespace MinoVan.Models.Shared.Enums
{
    public enum CommentType
    {
        Undefined = 0,
        Task = 1,
        Decision = 2,
        Minutes,
        Topic,
        Meeting,
    }
}
