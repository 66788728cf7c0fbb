/*
 * Describes a file attached to a meeting item and tracks its download for the UI. It keeps server,
 * local and copy paths, the source id, its place in a list, details of the original file, and its
 * annotations. DownloadProgress drives IsProgressVisible. The download and selection flags raise
 * change notifications so bound views can update.
 */
using System;
using System.Collections.Generic;
using MinoVan.Models.Shared.Enums;
using MinoVan.Client.App.ViewModels;

namespace MinoVan.Client.App.Models
{
    public class Attachment : BasePropertyChanged
    {
        public Guid Id { get; set; }
        public int TenantId { get; set; }

        public Tenant Tenant { get; set; }
        public Guid SourceId { get; set; }

        public Topic Topic { get; set; }

        public Guid? TopicId { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public string LocalFilePath { get; set; }
        public string FilePathOfCopy { get; set; }

        public Guid ListItemId { get; set; }
        public int PlaceInList { get; set; }
        public string FileExtension { get; set; }

        public string PathToOriginal { get; set; }
        public string ResidesInWeb { get; set; }
        public string VersionNr { get; set; }
        public DateTime LastModifiedOriginal { get; set; }
        public List<AttachmentAnnotation> Annotations { get; set; }

        public DateTime TimeLastModified { get; set; }
        public DateTime Created { get; set; }

        public AttachmentType AttachmentType { get; set; }

        /// <summary>
        /// Progress is read as a percentage. Both 0 and 100 hide the progress indicator, and any
        /// value in between shows it: 0 is hidden, 42.5 is shown, and 100 is hidden again.
        /// </summary>
        private double _downloadProgress;
        public double DownloadProgress
        {
            get => _downloadProgress;
            set
            {
                // The value is stored and announced on every set, even when it is the same as
                // before.
                _downloadProgress = value;

                if (_downloadProgress == 0 || _downloadProgress == 100)
                {
                    IsProgressVisible = false;
                }
                else
                {
                    IsProgressVisible = true;
                }

                // IsProgressVisible is announced here as well as by its own setter, so listeners
                // get the event even when visibility did not change.
                OnPropertyChanged(nameof(DownloadProgress));
                OnPropertyChanged(nameof(IsProgressVisible));
            }
        }
        public bool IsUpdated { get; set; }
        public bool ThumbnailsDownloaded { get; set; }
        private bool _isProgressVisible;
        public bool IsProgressVisible
        {
            get => _isProgressVisible;
            set
            {
                // Only a real change is stored and announced; setting the same value again does
                // nothing.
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
                    OnPropertyChanged(nameof(IsFileDownLoaded));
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
