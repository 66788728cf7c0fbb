/*
 * A titled start-to-end date range tagged with a TimeFrameType.
 */
using System;
using MinoVan.Models.Shared.Enums;

namespace MinoVan.Client.App.Models
{
    public class TimeFrame
    {
        public string Title { get; set; }
        public TimeFrameType TimeFrameType { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }

    }
}
