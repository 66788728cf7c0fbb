using System;

namespace MinoVan.Client.App.ViewModels
{
    /// <summary>
    /// <para>View model for every value that needs to be presented as a switch cell in UI</para>
    /// <para>Important property of this view model is <see cref="TogglesAllSwitches"/>, if this property is set to true, it toggles every other switch on the view when its value changes</para>
    /// </summary>
    public class SwitchCellViewModel<T> : BasePropertyChanged
    {
        #region Properties

        /// <summary>
        /// Key property (mostly used for unique key in DB)
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Text written on the switch cell
        /// </summary>
        private string text;
        /// <summary>
        /// Raises PropertyChanged only when the text actually changes, so rebinding the same value
        /// does not refresh the cell.
        /// </summary>
        public string Text
        {
            get
            {
                return text;
            }

            set
            {
                if (text != value)
                {
                    text = value;
                    OnPropertyChanged(nameof(Text));
                }
            }
        }

        /// <summary>
        /// Property indicating wherether <see cref="MinoVan.Client.App.Views.SharedViews.SimpleSwitchCellView"/> is on/off
        /// If <see cref="TogglesAllSwitches"/> is true (<see cref="MinoVan.Client.App.Views.SharedViews.TogglingSwitchCellView"/>), switching it on/off will switch all property values that have <see cref="MinoVan.Client.App.Views.SharedViews.TogglingSwitchCellView"/> bound
        /// </summary>
        private bool on;
        /// <summary>
        /// Change-guarded like Text; a toggling cell that sets every other switch to the value it
        /// already holds fires no events for them.
        /// </summary>
        public bool On
        {
            get
            {
                return on;
            }
            set
            {
                if (on != value)
                {
                    on = value;
                    OnPropertyChanged(nameof(On));
                }
            }
        }

        /// <summary>
        /// Object that switch cell represents
        /// </summary>
        public T BaseObject { get; set; }

        /// <summary>
        /// Indicates wwherether switching this view model on/off, toggles all the switches on the page
        /// To do this, you need to use <see cref="MinoVan.Client.App.Views.SharedViews.TogglingSwitchCellView"/> to present this view model on the view
        /// </summary>
        public bool TogglesAllSwitches = false;
        #endregion
    }

}
