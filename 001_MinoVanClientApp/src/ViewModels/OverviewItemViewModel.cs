/*
 * Wraps an overview entry for binding, copying its fields and adding change notification plus
 * display values derived from entity type, selection and download state. Entries of type
 * attachment or minutes also get a full file path, a download progress of 0 or 1 depending on
 * whether a non-empty file exists there, and a selected flag from comparing their relative path
 * with the selected path. The setters for selection and progress also raise change events for the
 * colors and opacity computed from them, so bound views refresh those values too.
 */
using MinoVan.Client.App.Models;
using MinoVan.Client.App.Utilities;
using MinoVan.Models.Shared.Enums;
using System.ComponentModel;
using System.IO;
using Xamarin.Forms;

namespace MinoVan.Client.App.ViewModels
{
    public class OverviewItemViewModel : OverviewItem, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Other entity types, such as topic and whiteboard, keep PdfFilePath null,
        /// DownloadProgress 0 and CurrentlySelected false.
        /// </summary>
        public OverviewItemViewModel(OverviewItem overviewItem, string selectedPath)
        {
            this.Id = overviewItem.Id;
            this.Title = overviewItem.Title;
            this.FileName = overviewItem.FileName;
            this.EntityType = overviewItem.EntityType;
            this.Depth = overviewItem.Depth;
            this.RelativePath = overviewItem.RelativePath;
            this.TopicNumber = overviewItem.TopicNumber;

            if (overviewItem.EntityType == "attachment" || overviewItem.EntityType == "minutes")
            {
                FilePathOfCopy = overviewItem.FilePathOfCopy;
                PdfFilePath = SharedUtilityFunctions.GetFullPath(overviewItem.RelativePath);
                if (SharedUtilityFunctions.FileExists(PdfFilePath))
                {
                    FileInfo fileInfo = new FileInfo(PdfFilePath);
                    // A file that exists but has zero length counts as not downloaded, the same as
                    // a missing file.
                    DownloadProgress = fileInfo.Length > 0 ? 1 : 0;
                }
                else
                    DownloadProgress = 0;

                CurrentlySelected = overviewItem.RelativePath == selectedPath;
            }
        }

        public AttachmentType AttachmentType
        {
            get
            {
                switch (EntityType)
                {
                    case "minutes":
                        return AttachmentType.Minutes;
                    case "whiteboard":
                        return AttachmentType.Whiteboard;
                    case "attachment":
                        return AttachmentType.Attachment;
                }
                // Unknown entity types are treated as attachments.
                return AttachmentType.Attachment;
            }
        }

        /// <summary>
        /// These private auto-properties act as backing stores; setting them directly raises no
        /// change events.
        /// </summary>
        string pdfFilePath { get; set; }
        public string PdfFilePath
        {
            get { return pdfFilePath; }
            set
            {
                if (pdfFilePath != value)
                {
                    pdfFilePath = value;
                    OnPropertyChanged(nameof(PdfFilePath));
                }
            }
        }
        bool currentlySelected { get; set; }
        public bool CurrentlySelected
        {
            get { return currentlySelected; }
            set
            {
                if (currentlySelected != value)
                {
                    currentlySelected = value;
                    OnPropertyChanged(nameof(CurrentlySelected));
                    // IconColor and SelectedItemColor both read CurrentlySelected, so they are
                    // announced along with it.
                    OnPropertyChanged(nameof(IconColor));
                    OnPropertyChanged(nameof(SelectedItemColor));
                }
            }
        }
        double downloadProgress { get; set; }

        public double DownloadProgress
        {
            get { return downloadProgress; }
            set
            {
                if (downloadProgress != value)
                {
                    downloadProgress = value;
                    OnPropertyChanged(nameof(DownloadProgress));
                    OnPropertyChanged(nameof(AttachmentIconOpacity));
                    OnPropertyChanged(nameof(SeparatorColor));
                }
            }
        }

        public Color SeparatorColor
        {
            get
            {
                // The first color applies only to an attachment whose progress is strictly between
                // 0 and 1, for example 0.4; a progress of exactly 0 or 1 gives the second color.
                if (EntityType == "attachment" && (downloadProgress < 1 && downloadProgress > 0))
                    return Color.FromHex("#1f615f");
                else
                    return Color.FromHex("#e5e5e5");
            }
        }

        public bool CopyOfOriginalAvailable
        {
            get
            {
                return !string.IsNullOrEmpty(FilePathOfCopy);
            }
        }

        public Thickness ItemPadding
        {
            get
            {
                // Left padding grows by 10 per depth level: depth 3 gives 15 + 30 = 45.
                var padding = new Thickness(15, 0, 15, 0);
                if (Depth > 0)
                    padding.Left += (Depth * 10);

                return padding;
            }
        }

        /// <summary>
        /// Only a progress of exactly 1 gives full opacity; 0 or any partial value gives 0.6.
        /// </summary>
        public double AttachmentIconOpacity => DownloadProgress == 1 ? 1 : 0.6;

        public bool IsTopic => EntityType == "topic";

        public bool IsAttachment => EntityType == "attachment";

        public Color IconColor
        {
            get
            {
                // Only a selected attachment gets the first color; selected minutes entries keep
                // the default, and SelectedItemColor follows the same rule.
                if (EntityType == "attachment" && CurrentlySelected)
                    return Color.FromHex("#1f615f");
                else
                    return Color.FromHex("#444");
            }
        }

        public Color SelectedItemColor
        {
            get
            {
                if (EntityType == "attachment" && CurrentlySelected)
                    return Color.FromHex("#F2F3FB");
                else
                    return Color.White;
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
