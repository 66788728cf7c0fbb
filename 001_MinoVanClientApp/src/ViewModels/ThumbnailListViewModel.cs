/*
 * Holds thumbnail list state for binding: an observable item collection and two independent
 * visibility flags, starting with the indicator shown and the list hidden.
 */
using System.Collections.ObjectModel;

namespace MinoVan.Client.App.ViewModels
{
    public class ThumbnailListViewModel : BasePropertyChanged
    {
        private bool isIndicatorVisible;
        private bool isListVisible;

        public ThumbnailListViewModel()
        {
            IsIndicatorVisible = true;
            IsListVisible = false;
            ThumbnailItems = new ObservableCollection<ThumbnailItemViewModel>();
        }

        /// <summary>
        /// Adds and removes are reported by the collection itself, but assigning a new collection
        /// through this setter raises no property-change notification.
        /// </summary>
        public ObservableCollection<ThumbnailItemViewModel> ThumbnailItems { get; set; }

        public bool IsIndicatorVisible
        {
            get { return isIndicatorVisible; }
            set
            {
                // Notification is raised only when the value actually changes; setting the current
                // value again does nothing.
                if (isIndicatorVisible != value)
                {
                    isIndicatorVisible = value;
                    OnPropertyChanged(nameof(IsIndicatorVisible));
                }
            }
        }

        public bool IsListVisible
        {
            get { return isListVisible; }
            set
            {
                if (isListVisible != value)
                {
                    isListVisible = value;
                    OnPropertyChanged(nameof(IsListVisible));
                }
            }
        }
    }
}
