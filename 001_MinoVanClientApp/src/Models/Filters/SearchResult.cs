/*
 * One search hit prepared for display and multi-selection, notifying on Name, DateStamp and
 * IsSelected.
 */
using MinoVan.Client.App.ViewModels;
using MinoVan.Models.Shared.Enums;
using System;

namespace MinoVan.Client.App.Models.Filters
{
    public class SearchResult : BasePropertyChanged
    {
        DateTime _dateStamp;
        string _name;

        public string Id { get; set; }
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // EntityType must be set before Name for a topic to get the trimming and leading
                // space: "  a b " becomes " a b". A null name throws for topics, and every set
                // notifies even when nothing changed.
                if (EntityType == EntityType.Topic)
                {
                    _name = " " + value.Trim();
                }
                else
                {
                    _name = value;
                }

                OnPropertyChanged("Name");
            }
        }
        public string MeetingTitle { get; set; }
        public string MeetingId { get; set; }
        public string MeetingTypeId { get; set; }
        public DateTime DateStamp
        {
            get
            {
                return _dateStamp;
            }
            set
            {
                // Stores the value converted to local time, and an Unspecified kind is treated as
                // UTC. The check compares the incoming value with that converted copy, so
                // assigning the same source value again notifies whenever the local offset is not
                // zero.
                if (_dateStamp != value)
                {
                    _dateStamp = value.ToLocalTime();
                    OnPropertyChanged("DateStamp");
                }
            }
        }
        public EntityType EntityType { get; set; }

        // IS SELECTED - Used for multiselect

        private bool _isSelected = false;

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // Notifies only on change, so selecting an item that is already selected raises
                // nothing.
                if (_isSelected == value) return;
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
    }
}
