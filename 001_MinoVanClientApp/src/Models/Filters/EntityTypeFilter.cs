/*
 * Pairs one entity type with a flag that turns it on or off.
 */
using MinoVan.Models.Shared.Enums;

namespace MinoVan.Client.App.Models.Filters
{
    public class EntityTypeFilter
    {
        public EntityType SearchVertical { get; set; }
        public bool Enabled { get; set; }
    }
}
