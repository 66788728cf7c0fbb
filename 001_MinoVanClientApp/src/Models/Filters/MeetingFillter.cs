/*
 * Holds paging, date-range and meeting-type criteria, with sort order as a plain int. The
 * constructor creates an empty MeetingTypeIds list, so callers can add ids without a null check.
 */
using System;
using System.Collections.Generic;

namespace MinoVan.Client.App.Models.Filters
{
    public class MeetingFillter
    {
        public int TakeRows { get; set; }
        public int SkipRows { get; set; }
        public int SortOrder { get; set; }
        public List<Guid> MeetingTypeIds { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }

        public MeetingFillter()
        {
            MeetingTypeIds = new List<Guid>();
        }
    }
}
