/*
 * Extends the task details view with a label template that shows each item's Name in a colour
 * looked up in the view's resources first, then the application's.
 */
using MinoVan.Client.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Views.ContentViews
{
    public partial class MeetingTaskDetailsView : ContentView
    {
        #region Members
        MeetingTaskDetailsViewModel ViewModel { get; set; }
        #endregion

        /// <summary>
        /// Builds the template that shows an item's name in the task details.
        /// </summary>
        private DataTemplate CreateNameTemplate()
        {
            return new DataTemplate(() =>
            {
                var label = new Label();

                object textColor;
                // Falls back to the app-wide dictionary only when this view lacks the key; a key
                // missing there too makes the indexer throw.
                if (!Resources.TryGetValue("BlackMinoVan", out textColor))
                {
                    textColor = Application.Current.Resources["BlackMinoVan"];
                }
                // The cast throws if the resource is not a Color.
                label.TextColor = (Color)textColor;

                // The path resolves against each templated item's BindingContext.
                label.SetBinding(Label.TextProperty, "Name");
                return label;
            });
        }
    }
}
