/*
 * Holds an annotation record: the user and tenant it belongs to, how it is shared and with which
 * users, its kind, and its creation, change and deletion times. All members are plain properties
 * with no change notification.
 */
using MinoVan.Models.Shared.Enums;
using System;
using System.Collections.Generic;

namespace MinoVan.Client.App.Models
{
    public class Annotation
    {
        public Guid Id { get; set; }
        public Guid TenantId { get; set; }
        public Tenant Tenant { get; set; }
        public Guid UserId { get; set; }
        public User User { get; set; }
        public ShareType ShareType { get; set; }
        public List<User> SharedWith { get; set; }
        public AnnotationType AnnotationType { get; set; }
        public DateTime TimeLastModified { get; set; }
        public DateTime Created { get; set; }
        public DateTime Deleted { get; set; }
    }
}
