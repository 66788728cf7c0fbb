/*
 * Links a principal to a meeting within a tenant, with each reference held both as an id and as an
 * object, plus a stored name and principal name.
 */
using System;

namespace MinoVan.Client.App.Models
{
    public class Participant
    {
        public Guid Id { get; set; }

        public Guid TenantId { get; set; }
        public Tenant Tenant { get; set; }

        public Guid MeetingId { get; set; }
        public Meeting Meeting { get; set; }


        public Guid PrincipalId { get; set; }
        public Principal Principal { get; set; }

        public string UserPrincipalName { get; set; }

        public string Name { get; set; }

    }
}
