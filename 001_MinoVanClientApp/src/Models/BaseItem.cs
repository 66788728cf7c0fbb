/*
 * Base for list items that bind a title, a selection flag and a translation flag to the UI. Each
 * setter stores and announces a value only when it differs from the current one, so setting the
 * same value again raises no event.
 */
using MinoVan.Client.App.ViewModels;

namespace MinoVan.Client.App.Models
{
    public class BaseItem : BasePropertyChanged
    {
        private string _title;
        private bool _isTranslate;
        private bool _isSelected;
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
        public bool IsTranslate
        {
            get => _isTranslate;
            set
            {
                if (_isTranslate != value)
                {
                    _isTranslate = value;
                    OnPropertyChanged(nameof(IsTranslate));
                }
            }
        }
        public string Title
        {
            get => _title;
            set
            {
                // Strings are compared by value, so assigning an equal string held in a different
                // instance raises nothing.
                if (_title != value)
                {
                    _title = value;
                    OnPropertyChanged(nameof(Title));
                }
            }
        }
    }
}
