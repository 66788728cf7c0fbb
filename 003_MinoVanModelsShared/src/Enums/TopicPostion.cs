/*
 * Nesting levels: Topic is 0, SubTopic is 1 and SubbSubTopic is 2.
 */
namespace MinoVan.Models.Shared.Enums
{
    public enum TopicPostion
    {
        Topic = 0,
        SubTopic = 1,
        SubbSubTopic = 2,
    }
}
