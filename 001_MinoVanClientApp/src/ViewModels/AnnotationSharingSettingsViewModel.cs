/*
 * Holds sharing state for annotations: a share type that starts as Public and an observable user
 * list, with an icon string derived from the share type and refreshed whenever it changes.
 */
using System.Collections.ObjectModel;
using MinoVan.Client.App.Helpers;
using MinoVan.Models.Shared.Enums;

namespace MinoVan.Client.App.ViewModels
{
    public class AnnotationSharingSettingsViewModel : BasePropertyChanged
    {
        private ShareType shareType;

        public AnnotationSharingSettingsViewModel()
        {
            this.shareType = ShareType.Public;
            this.Users = new ObservableCollection<UserViewModel>();
        }
        public ShareType ShareType
        {
            get
            {
                return this.shareType;
            }            
            set
            {
                if (this.shareType != value)
                {
                    this.shareType = value;
                    // Icon has no backing field and is computed from ShareType, so its binding has
                    // to be told here to re-read it.
                    OnPropertyChanged("Icon");
                    OnPropertyChanged("ShareType");
                }
            }
        }

        public string Icon
        {
            get
            {
                return this.ShareType.GetSharingIcon();
            }
        }
        public ObservableCollection<UserViewModel> Users { get; set; }

    }
}
