/*
 * Builds a bindable view of an attachment context: the constructor copies the context's fields,
 * resolves the PDF's full path from its relative path, starts with no overview items and fills
 * default annotation sharing settings with one entry per known user. The PDF path, selected
 * overview item and sharing settings raise change events only when their values really change.
 */
using System.Collections.Generic;
using System.ComponentModel;
using MinoVan.Client.App.Models;
using MinoVan.Client.App.Utilities;

namespace MinoVan.Client.App.ViewModels
{
    public class AttachmentContextViewModel : AttachmentContext, INotifyPropertyChanged
    {
        private string pdfFilePath;
        private OverviewItemViewModel selectedOverviewItem;
        private AnnotationSharingSettingsViewModel annotationSharingSettings;

        public event PropertyChangedEventHandler PropertyChanged;

        public AttachmentContextViewModel(AttachmentContext attachmentContext)
        {
            this.MeetingId = attachmentContext.MeetingId;
            this.OverviewItems = new List<OverviewItem>();
            this.PdfFilePath = SharedUtilityFunctions.GetFullPath(attachmentContext.RelativePath);
            this.RelativePath = attachmentContext.RelativePath;
            this.PreferredLanguage = attachmentContext.PreferredLanguage;
            this.BaseDownloadUrl = attachmentContext.BaseDownloadUrl;
            this.AllUsers = attachmentContext.AllUsers;
            this.CurrentUser = attachmentContext.CurrentUser;
            this.AnnotationSharingSettings = new AnnotationSharingSettingsViewModel();
            this.TenantId = attachmentContext.TenantId;
            // AllUsers must be non-null here, since a foreach over a null collection throws
            // NullReferenceException.
            foreach (var user in this.AllUsers)
                AnnotationSharingSettings.Users.Add(new UserViewModel(user));
        }

        public string PdfFilePath
        {
            get
            {
                return this.pdfFilePath;
            }
            set
            {
                if (this.pdfFilePath != value)
                {
                    this.pdfFilePath = value;
                    // A new PDF path also notifies SelectedOverviewItem, so bindings on the
                    // current item re-read it for the new file.
                    OnPropertyChanged("SelectedOverviewItem");
                    OnPropertyChanged("PdfFilePath");
                }
            }
        }

        public OverviewItemViewModel SelectedOverviewItem
        {
            get
            {
                return this.selectedOverviewItem;
            }            
            set
            {
                // Null is ignored, so clearing a list's selection keeps the last selected item
                // rather than emptying this property.
                if (this.selectedOverviewItem != value && value != null)
                {
                    this.selectedOverviewItem = value;
                    OnPropertyChanged("SelectedOverviewItem");                    
                }
            }
        }        
    
        public AnnotationSharingSettingsViewModel AnnotationSharingSettings
        {
            get
            {
                return this.annotationSharingSettings;
            }
            set
            {
                if (this.annotationSharingSettings != value)
                {
                    this.annotationSharingSettings = value;
                    OnPropertyChanged("AnnotationSharingSettings");
                }
            }
        }

        /// <summary>
        /// Raises the event with explicit names; this class declares its own event rather than
        /// inheriting BasePropertyChanged.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
