/*
 * Meeting output categories with explicit values; 0 means Undefined.
 */
namespace MinoVan.Models.Shared.Enums
{
    public enum MeetingOutputType
    {
        Undefined = 0,
        Minutes = 1,
        Task = 2,
        Decision = 3,
    }
}
