/*
 * Pairs an id with a timestamp and a loaded flag.
 */
using System;

namespace MinoVan.Client.App.Models
{
    public class CacheItem
    {
        public DateTime Timestamp { get; set; }
        public bool Loaded { get; set; }
        public Guid Id { get; set; }
    }
}
