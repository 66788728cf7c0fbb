/*
 * Adds a list of ids to BaseItem; the list starts null.
 */
using System;
using System.Collections.Generic;

namespace MinoVan.Client.App.Models.Filters
{
    public class FilterItem : BaseItem
    {
        public List<Guid> Ids { get; set; }
    }
}
