/*
 * Holds a tag's id, title, owning tenant as both id and object, and its creation and last-modified
 * times.
 */
using System;
using System.Net.Http.Headers;

namespace MinoVan.Client.App.Models
{
    public class Tag
    {
        public Guid Id { get; set; }

        public Guid TenantId { get; set; }

        public Tenant Tenant { get; set; }

        public string Title { get; set; }
        public DateTime TimeLastModified { get; set; }
        public DateTime Created { get; set; }

    }
}
