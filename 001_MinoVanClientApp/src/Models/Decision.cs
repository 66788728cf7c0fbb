/*
 * Holds a recorded decision: its reference number, title, description, tags, and the meeting type,
 * meeting and topic it belongs to. It also keeps its decided, created, changed and deleted times.
 * Only Comments and IsSelected raise change notifications, so those are the parts a bound view
 * follows.
 */
using MinoVan.Client.App.ViewModels;
using MinoVan.Client.App.Models.Comment;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MinoVan.Client.App.Models
{
    public class Decision : BasePropertyChanged
    {

        public Guid Id { get; set; }
        public string ReferenceNumber { get; set; }
        public string TenantId { get; set; }
        public Tenant Tenant { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public Guid MeetingTypeId { get; set; }
        public MeetingType MeetingType { get; set; }
        public Guid? TopicId { get; set; }
        public Topic Topic { get; set; }
        public List<Tag> Tags { get; set; }
        public DateTime Decided { get; set; }
        public DateTime Created { get; set; }
        public DateTime TimeLastModified { get; set; }
        public DateTime Deleted { get; set; }
        /// <summary>
        /// Kept apart from Comments and not derived from it, so it can differ from Comments.Count.
        /// </summary>
        public int CommentCount { get; set; }
        private ObservableCollection<MinoVanComment> _comments;
        public Guid MeetingId { get; set; }
        public string MeetingTitle { get; set; }
        public ObservableCollection<MinoVanComment> Comments
        {
            get => _comments;
            set
            {
                if (_comments != value)
                {
                    // Replacing the collection is announced here; adding or removing comments
                    // inside it raises the collection's own events instead.
                    _comments = value;
                    OnPropertyChanged(nameof(Comments));
                }
            }
        }
        private bool _isSelected = false;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }
    }
}
