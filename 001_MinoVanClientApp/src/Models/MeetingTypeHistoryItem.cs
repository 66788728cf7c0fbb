/*
 * Represents one past output of a meeting type, such as minutes, as a downloadable list entry. It
 * holds ids as strings, the meeting's title and times, and a display label in HistoryDeatilString.
 * Download state flows one way: DownloadProgress reaching 100 sets IsFileDownLoaded, which hides
 * the progress indicator.
 */
using MinoVan.Client.App.ViewModels;
using MinoVan.Models.Shared.Enums;
using System;

namespace MinoVan.Client.App.Models
{
    public class MeetingTypeHistoryItem: BasePropertyChanged
    {
        public bool ThumbnailsDownloaded { get; set; }
        private bool _isProgressVisible;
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
        private bool _isFileDownLoaded = false;
        public bool IsFileDownLoaded
        {
            get => _isFileDownLoaded;
            set
            {
                if (_isFileDownLoaded != value)
                {
                    _isFileDownLoaded = value;
                    // Only becoming true changes visibility, by hiding the indicator; becoming
                    // false leaves it unchanged.
                    if (_isFileDownLoaded)
                    {
                        IsProgressVisible = false;
                    }
                    OnPropertyChanged(nameof(IsFileDownLoaded));
                }
            }
        }
        private double _downloadProgress;
        public double DownloadProgress
        {
            get => _downloadProgress;
            set
            {
                // The value is stored and announced on every set. Only exactly 100 marks the file
                // as downloaded, and lower values set later never clear that flag.
                _downloadProgress = value;
                if (_downloadProgress == 100)
                {
                    IsFileDownLoaded = true;
                }
                OnPropertyChanged(nameof(DownloadProgress));
            }
        }
        private string _title;
        public string Title 
        {
            get => _title;
            set 
            {
                if(_title != value)
                {
                    _title = value;
                    OnPropertyChanged(nameof(Title));
                }
            }
        }       
        public string Id { get; set; }
        public int TenantId { get; set; }
        public string ReferenceNumber { get; set; }
        public string Description { get; set; }
        public string Identifier { get; set; }
        public DateTime Created { get; set; }
        /// <summary>
        /// Kept as text, so no date parsing or local-time conversion happens here.
        /// </summary>
        public string DueDate{ get; set; }
        public MeetingOutputType MeetingOutputType { get; set; }
        public string MeetingId { get; set; }
        public string MeetingTitle { get; set; }
        private DateTime _meetingStartTime;
        public DateTime MeetingStartTime
        {
            get => _meetingStartTime;
            set
            {
                if(_meetingStartTime != value)
                {
                    // The incoming value is compared with the stored local value and then stored
                    // after ToLocalTime. A Utc value is shifted into the local zone, and an
                    // Unspecified value is treated as UTC.
                    _meetingStartTime = value.ToLocalTime();
                    OnPropertyChanged(nameof(MeetingStartTime));
                }
            }
        }
        private DateTime _meetingEndTime;
        public DateTime MeetingEndTime
        {
            get => _meetingEndTime;
            set
            {
                if (_meetingEndTime != value)
                {
                    // Uses the same local-time conversion as MeetingStartTime.
                    _meetingEndTime = value.ToLocalTime();
                    OnPropertyChanged(nameof(MeetingEndTime));
                }
            }
        }
        public string MeetingTypeId { get; set; }
        public string HistoryDeatilString
        {
            get
            {                
                // Minutes are labelled by meeting title and other outputs by reference number. The date
                // follows the current culture, for example " - 05 Mar 2024".
                if (MeetingOutputType == MinoVan.Models.Shared.Enums.MeetingOutputType.Minutes)
                {
                    // Created is formatted as it is, with no ToLocalTime, unlike the meeting times
                    // above.
                    return MeetingTitle + string.Format(" - {0:dd MMM yyyy}", Created);
                }
                else
                {
                    return ReferenceNumber + string.Format(" - {0:dd MMM yyyy}", Created);
                }               
            }
        }
    }
}
