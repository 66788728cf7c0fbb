/*
 * Time window selectors with explicit values 0 to 8; Undefined 0 is the default, and CustomPeriod
 * and CustomFrom are 7 and 8.
 */
namespace MinoVan.Models.Shared.Enums
{
    public enum TimeFrameType
    {
        Undefined = 0,
        Upcoming = 1,
        Next7Days = 2,
        Last7Days = 3,
        LastMonth = 4,
        Last6Months = 5,
        LastYear = 6,
        CustomPeriod = 7,
        CustomFrom = 8
    }
}
