/*
 * Abstract base shared by meetings, meeting types and tasks. It holds the common id, tenant,
 * title, location, description, principals, topics, modification times and version number. Title,
 * Principals and Topics raise change notifications; the rest are plain properties.
 */
using MinoVan.Client.App.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MinoVan.Client.App.Models
{
    public abstract class BaseMeeting : BasePropertyChanged
    {
        private List<Principal> _principals;
        private List<Topic> _topics;
        private string _title;
        public Guid Id { get; set; }
        public int TenantId { get; set; }
        public Tenant Tenant { get; set; }
        public string Title
        {
            get => _title;       // Simply return the value
            // A null title is ignored and the old one kept, yet the notification still fires. A
            // non-null title is stored trimmed, so "  Budget " becomes "Budget".
            set { if (value!=null) { _title = value.Trim(); } OnPropertyChanged(nameof(Title)); }
        }
        public Guid? LocationId { get; set; }
        public Location Location { get; set; }
        public string Description { get; set; }
        public List<Principal> Principals
        {
            get => _principals;
            set
            {
                if (_principals != value)
                {
                    _principals = value;
                    if (_principals != null)
                    {
                        // A new list sorted by PrincipalType is stored, not the caller's list, so
                        // later edits to the caller's list are not seen here. Assigning that same
                        // caller list again still counts as a change, because the stored reference
                        // is the sorted copy.
                        _principals = _principals.OrderBy(c => c.PrincipalType).ToList();
                    }
                    OnPropertyChanged(nameof(Principals));
                }
            }
        }
        public List<Topic> Topics
        {
            get => _topics;
            set
            {
                if (_topics != value)
                {
                    _topics = value;
                    OnPropertyChanged(nameof(Topics));
                }
            }
        }
        public Guid OrganizerId { get; set; }
        public DateTime TimeLastModified { get; set; }
        public DateTime Created { get; set; }
        public DateTime Deleted { get; set; }

        public int VersionId { get; set; }
    }
}
