/*
 * Extends the meeting filter with a search term and a list of entity-type toggles.
 */
using MinoVan.Models.Shared.Enums;
using System.Collections.Generic;

namespace MinoVan.Client.App.Models.Filters
{
    public class SearchResultFilter : ClientSideMeetingsFilter
    {
        public string SearchTerm { get; set; }
        public List<EntityTypeFilter> SearchVerticals { get; set; }

    }
}
