/*
 * Holds paging, sort order, meeting-type and date-range criteria. No list is created here, so
 * MeetingTypeIds stays null until assigned, unlike MeetingFillter.
 */
using MinoVan.Client.App.Helpers;
using System;
using System.Collections.Generic;

namespace MinoVan.Client.App.Models.Filters
{
    public class ClientSideMeetingsFilter
    {
        public ClientSideMeetingsFilter()
        {
        }

        public List<Guid> MeetingTypeIds { get; set; }
        public int SkipRows { get; set; }
        public int TakeRows { get; set; }
        public MinoVan.Models.Shared.Enums.SortOrder SortOrder { get; set; }

        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }
}
