/*
 * A named, tenant-scoped entity with source and type enums and timestamps, which User extends.
 * Deleted is a non-nullable DateTime, so it is DateTime.MinValue when unset.
 */
using MinoVan.Models.Shared.Enums;
using System;

namespace MinoVan.Client.App.Models
{
    public class Principal
    {
        public Guid Id { get; set; }
        public Guid TenantId { get; set; }
        public Tenant Tenant { get; set; }
        public string Name { get; set; }
        public  DateTime TimeLastModified { get; set; }
        public DateTime Created { get; set; }
        public DateTime Deleted { get; set; }
        public PrincipalSource PrincipalSource { get; set; }
        public PrincipalType PrincipalType { get; set; }
    }
}
