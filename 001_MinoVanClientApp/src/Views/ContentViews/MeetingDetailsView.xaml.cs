/*
 * Compiled XAML content view whose constructor loads its layout, then runs an unsubscribe step
 * followed by a subscribe step.
 */
using Xamarin.CommunityToolkit;

using MinoVan.Models;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Extensions;
using MinoVan.Client.App.ViewModels;

namespace MinoVan.Client.App.Views.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeetingDetailsView : ContentView
    {

        public MeetingDetailsView ( )
        {

            // Runs first so the elements declared in XAML exist before any later constructor step.
            InitializeComponent ( );
            this.UnSubscribeMessagCenter ( );
            this.SubscribeMessagCenter ( );
        }



        #region Methods

        /// <summary>
        /// Body is empty, so calling it currently does nothing.
        /// </summary>
        private void SubscribeMessagCenter ( )
        { }

        private void UnSubscribeMessagCenter ( )
        { }



        #endregion    

    }

}
