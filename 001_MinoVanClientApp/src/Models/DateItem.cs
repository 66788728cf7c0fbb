/*
 * Pairs an id with a text value.
 */
using System;

namespace MinoVan.Client.App.Models
{
    public class DateItem
    {
        public Guid Id { get; set; }
        public string Text { get; set; }
    }
}
