/*
 * Stores one annotation as a row in the SQLite local database. The annotation content is kept as a
 * JSON string, along with the author's email and the entity it is linked to by EntityId. Only
 * Synced raises a change notification, so bound views see when a sync time is set or cleared.
 */
using MinoVan.Client.App.ViewModels;
using MinoVan.Models.Shared.Enums;
using SQLite;
using System;

namespace MinoVan.Client.App.Models
{
    public class AnnotationItem :BasePropertyChanged
    {
        /// <summary>
        /// SQLite assigns this key on insert; before that it holds 0.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string SignedInKey { get; set; }
        public Guid LocalIdentifier { get; set; }
        public Guid UniqueIdentifier { get; set; }
        public Guid EntityId { get; set; }
         public AttachmentType AttachmentType { get; set; }
        /// <summary>
        /// User Email Address
        /// </summary>
        public string AuthorEmail { get; set; }

        public string AnnotationJson { get; set; }

        public DateTimeOffset TimeLastModified { get; set; }

        private DateTimeOffset? _synced;
        public DateTimeOffset? Synced
        {
            get => _synced;
            set
            {
                if (_synced != value)
                {
                    _synced = value;
                    OnPropertyChanged();
                }
            }
        }
        public DateTimeOffset? Deleted { get; set; }
    }
}
