/*
 * Progress states with explicit values 0 to 6; Undefined 0 is the default.
 */
namespace MinoVan.Models.Shared.Enums
{
    public enum Status
    {
        Undefined = 0,
        NotStarted = 1,
        InProgress = 2,
        Completed = 3,
        Deferred = 4,
        WaitingOnSomeoneElse = 5,
        Approved = 6,
    }
}
