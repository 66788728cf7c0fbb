/*
 * Models a scheduled meeting on top of BaseMeeting. It adds start and end times, the meeting type,
 * attachments, participants, minutes and whiteboard files, publishing state and an online join
 * link. Several setters link flags together: setting a minutes file name sets HaveMinutes, and
 * reaching 100 percent minutes progress marks the minutes as downloaded, which in turn hides the
 * progress indicator. Only properties with backing fields raise change notifications.
 */
using MinoVan.Client.App.Helpers;
using MinoVan.Client.App.ViewModels;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using MinoVan.Models.Shared.Enums;
namespace MinoVan.Client.App.Models
{
    public class Meeting : BaseMeeting    {
        private DateTime _startTime;
        private DateTime _endTime;
        private string _minutesFileName;
        public DateTime StartTime
        {
            get => _startTime;
            set
            {
                // The incoming value is compared with the stored one, which is already in local
                // time, and is then stored after ToLocalTime. A Utc value is shifted into the
                // local zone, an Unspecified value is treated as UTC, and a Local value is kept.
                if(_startTime != value)
                {
                    _startTime = value.ToLocalTime();
                    OnPropertyChanged(nameof(StartTime));
                }
            }
        }
        public DateTime EndTime
        {
            get => _endTime;
            set
            {
                if (_endTime != value)
                {
                    // Uses the same local-time conversion as StartTime.
                    _endTime = value.ToLocalTime();
                    OnPropertyChanged(nameof(EndTime));
                }
            }
        }
        public Guid MeetingTypeId { get; set; }
        public MeetingType MeetingType { get; set; }
        private List<Attachment> _attachments;
        private bool _haveOrganizerPermission;

        private double _downloadMinutesProgress;
        private bool _isMinutesDownloaded;
        private bool _isProgressVisible;
        private bool _isSelected = false;
        public bool HaveOrganizerPermission
        {
            get => _haveOrganizerPermission;
            set
            {
                if (_haveOrganizerPermission != value)
                {
                    _haveOrganizerPermission = value;
                    OnPropertyChanged(nameof(HaveOrganizerPermission));
                }
            }
        }

        public string MinutesFileName
        {
            get => _minutesFileName;
            set
            {
                // HaveMinutes is only ever set to true here. Clearing the name leaves HaveMinutes
                // as it was, and HaveMinutes itself raises no notification.
                _minutesFileName = value;
                if (!string.IsNullOrEmpty(_minutesFileName))
                {
                    HaveMinutes = true;
                }
                OnPropertyChanged(nameof(MinutesFileName));
            }
        }

        public bool HaveMinutes { get; set; }

        public double DownloadMinutesProgress
        {
            get => _downloadMinutesProgress;
            set
            {
                // The value is stored and announced on every set. Only exactly 100 marks the
                // minutes as downloaded: 99.9 leaves the flag unchanged, and dropping below 100
                // later does not clear it.
                _downloadMinutesProgress = value;
                if (_downloadMinutesProgress == 100)
                {
                    IsMinutesDownloaded = true;
                }
                OnPropertyChanged(nameof(DownloadMinutesProgress));
            }
        }
        public bool IsProgressVisible
        {
            get => _isProgressVisible;
            set
            {
                if (_isProgressVisible != value)
                {
                    _isProgressVisible = value;
                    OnPropertyChanged(nameof(IsProgressVisible));
                }
            }
        }
        public bool IsMinutesDownloaded
        {
            get => _isMinutesDownloaded;
            set
            {
                if (_isMinutesDownloaded != value)
                {
                    _isMinutesDownloaded = value;
                    // Becoming true hides the progress indicator; becoming false leaves its
                    // visibility as it was.
                    if(_isMinutesDownloaded)
                    {
                        IsProgressVisible = false;
                    }
                    OnPropertyChanged(nameof(IsMinutesDownloaded));
                }
            }
        }
        public DateTime Reserved { get; set; }
        public DateTime? Published { get; set; }        
        public DateTime? MinutesPublished { get; set; }
        public DateTime? MeetingLastModified { get; set; }
        public List<User> AllUsers { get; set; }
        public List<Participant> Participants { get; set; }
        public List<Attachment> Attachments
        {
            get => _attachments;
            set
            {
                // Replacing the list is announced. Adding to or removing from the same list is
                // not, since List raises no events.
                if (_attachments != value)
                {
                    _attachments = value;

                    OnPropertyChanged(nameof(Attachments));
                }
            }
        }
        public Guid OutlookItemId { get; set; }
        public bool CreatedFromOutlook { get; set; }
        public string JoinOnlineMeetingUrl { get; set; }
        public NumberedListRenderType NumberedListRenderType { get; set; }
        public bool Loaded { get; set; }
        public Attachment Minutes { get; set; }
        public Attachment WhiteBoard { get; set; }
        public bool IsPublished { get; set; }
        public int Timestamp { get; set; }
        public bool UserHasSiteAccess { get; set; }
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
