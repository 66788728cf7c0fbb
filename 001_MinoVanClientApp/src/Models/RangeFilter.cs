/*
 * Start and end of a range, with month and year each kept as a separate DateTime, plus lists of
 * month and year DateItems.
 */
using MinoVan.Client.App.Helpers;
using MinoVan.Models.Shared.Enums;
using System;
using System.Collections.Generic;

namespace MinoVan.Client.App.Models
{
    public class RangeFilter
    {
        public DateTime StartMonth { get; set; }
        public DateTime StartYear { get; set; }

        public DateTime EndMonth { get; set; }
        public DateTime EndYear { get; set; }

        public List<DateItem> Months { get; set; }
        public List<DateItem> Years { get; set; }
    }
}
